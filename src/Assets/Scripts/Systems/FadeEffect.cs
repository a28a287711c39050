using UnityEngine;

/// <summary>
/// Shows or hides an event object of the animal view, fading over FadeDuration seconds unless instant.
/// </summary>
public class FadeEffect : MonoBehaviour
{
    public float FadeDuration = 1f;

    private float _alpha = 1f;
    private float _target = 1f;

    public float Alpha => _alpha;

    public void Fade(bool show, bool instantly)
    {
        _target = show ? 1f : 0f;
        if (instantly || FadeDuration <= 0)
            _alpha = _target;
        gameObject.SetActive(show || _alpha > 0);
    }

    private void Update()
    {
        _alpha = Mathf.MoveTowards(_alpha, _target, Time.deltaTime / FadeDuration);
        if (_alpha <= 0 && _target <= 0)
            gameObject.SetActive(false);
    }
}
