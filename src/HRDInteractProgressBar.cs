/*
 * Shows a fill bar while an HRDInteractable is being used and fades its icon once the interactable
 * is used or disabled. State changes arrive through the interactable's OnChangeState event. Update
 * fills the bar over the interactable's Duration.
 */
using UnityEngine;
using UnityEngine.UI;

public class HRDInteractProgressBar:MonoBehaviour
{
    public HRDInteractable Interactable;
    public Image bar;
    public Image icon;

    Transform ParentBar;

    float _totalDuration;
    float _currentDuration;

	void Awake ()
    {
        // Duration is read only once here, so later changes to it do not affect the fill rate.
        _totalDuration = Interactable.Duration;
        Interactable.OnChangeState += Interactable_OnChangeState;
        ParentBar = bar.transform.parent;
        ParentBar.gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        Interactable.OnChangeState -= Interactable_OnChangeState;
    }

    private void Interactable_OnChangeState(InteractState state, IInteractableUser user)
    {
        switch (state)
        {
            case InteractState.InUse:
                ParentBar.gameObject.SetActive(true);
                // Restarting from zero means each new use fills the bar from empty.
                _currentDuration = 0.0f;
                break;
            case InteractState.Disabled:
            case InteractState.Used:
                // Fade the icon out
                if(icon){
                    Color c = icon.color;
                    icon.color = new Color(c.r, c.g, c.b, 0.1f);
                }
                ParentBar.gameObject.SetActive(false);
                break;
            default:
                ParentBar.gameObject.SetActive(false);
                // Set icon color back
                if(icon){
                    Color c = icon.color;
                    icon.color = new Color(c.r, c.g, c.b, 1f);
                }
                break;
        }
        
    }

    /// <summary>
    /// The bar fills linearly and stops at full. For example, with a Duration of 2 it is at 0.5
    /// after 1 second and at 1 from 2 seconds on.
    /// </summary>
    void Update()
    {
        if (gameObject.activeInHierarchy)
        {
            _currentDuration += Time.deltaTime;
            _currentDuration = Mathf.Min(_totalDuration, _currentDuration);
            bar.fillAmount = _currentDuration / _totalDuration;
        }

    }
}
