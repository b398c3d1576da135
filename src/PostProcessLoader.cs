using UnityEngine;
using UnityEngine.PostProcessing;

/// <summary>
/// Assigns a post-processing profile to the PostProcessingBehaviour on this object at start.
/// </summary>
public class PostProcessLoader : MonoBehaviour
{
    PostProcessingBehaviour postprocess;
    public PostProcessingProfile Desktop;
    public PostProcessingProfile Android;
    public PostProcessingProfile IOS;
    // Use this for initialization
    void Start()
    {
        postprocess = this.GetComponent<PostProcessingBehaviour>();

        // The Android profile is used whatever the platform; Desktop and IOS are not read here.
        postprocess.profile = Android;
    }

    // Update is called once per frame
    void Update()
    {

    }
}
