// Stand-in for Unity's post-processing stack (UnityEngine.PostProcessing): the profile is held, no effect is applied.
namespace UnityEngine.PostProcessing
{
    public class PostProcessingProfile : ScriptableObject { }

    public class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }
}
