/*
 * Mirrors UI elements for right-to-left languages. Each component records the element's original
 * direction or alignment in Awake, together with its mirror. On enable, and on every language
 * change raised by GameSettings, it picks the mirror when the localisation manager reports a
 * right-to-left language and the original otherwise. The handler is subscribed in OnEnable and
 * removed in OnDisable. It also runs once on enable, so a language switched while the object was
 * inactive is still picked up.
 */
using TMPro;

using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Localization
{
    public class SwitchSliderAlignment : MonoBehaviour
    {
        private Slider _text;
        private Slider.Direction _originalAlignment;
        private Slider.Direction _inverseAlignment;

        public void Awake()
        {
            _text = GetComponent<Slider>();

            if (_text == null)
            {
                // Falls back to ExposedSlider when GetComponent finds no Slider.
                _text = GetComponent<ExposedSlider>();
            }

            _originalAlignment = _text.direction;

            // Each of the four slider directions maps to its reverse; for example, LeftToRight
            // becomes RightToLeft.
            switch (_originalAlignment)
            {
                case Slider.Direction.BottomToTop:
                    _inverseAlignment = Slider.Direction.TopToBottom;
                    break;
                case Slider.Direction.TopToBottom:
                    _inverseAlignment = Slider.Direction.BottomToTop;
                    break;
                case Slider.Direction.LeftToRight:
                    _inverseAlignment = Slider.Direction.RightToLeft;
                    break;
                case Slider.Direction.RightToLeft:
                    _inverseAlignment = Slider.Direction.LeftToRight;
                    break;
            }
        }

        public void OnEnable()
        {
            GameSettings.Instance.OnLanguageChange += OnLanguageChange;
            OnLanguageChange();
        }

        private void OnLanguageChange()
        {
            if (I2.Loc.LocalizationManager.IsRight2Left)
            {
                // Passing false changes only the fill direction and leaves the RectTransform
                // layout as it is.
                _text.SetDirection(_inverseAlignment, false);
            }

            else
            {
                _text.SetDirection(_originalAlignment, false);
            }
        }

        public void OnDisable()
        {
            GameSettings.Instance.OnLanguageChange -= OnLanguageChange;
        }
    }

    /// <summary>
    /// Awake reads the text component without a null check, so the attribute makes sure one is
    /// present.
    /// </summary>
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class SwitchTextAlignment : MonoBehaviour
    {
        private TextMeshProUGUI _text;
        private HorizontalAlignmentOptions _originalAlignment;
        private HorizontalAlignmentOptions _inverseAlignment;

        public void Awake()
        {
            _text = GetComponent<TextMeshProUGUI>();
            _originalAlignment = _text.horizontalAlignment;

            // Only Left and Right swap. Centred, justified and every other alignment serve as
            // their own mirror and stay unchanged.
            switch (_originalAlignment)
            {
                case HorizontalAlignmentOptions.Left:
                    _inverseAlignment = HorizontalAlignmentOptions.Right;
                    break;

                case HorizontalAlignmentOptions.Right:
                    _inverseAlignment = HorizontalAlignmentOptions.Left;
                    break;

                default:
                    _inverseAlignment = _originalAlignment;
                    break;
            }
        }

        public void OnEnable()
        {
            GameSettings.Instance.OnLanguageChange += OnLanguageChange;
            OnLanguageChange();
        }

        private void OnLanguageChange()
        {
            if (I2.Loc.LocalizationManager.IsRight2Left)
            {
                _text.horizontalAlignment = _inverseAlignment;
            }

            else
            {
                _text.horizontalAlignment = _originalAlignment;
            }
        }

        public void OnDisable()
        {
            GameSettings.Instance.OnLanguageChange -= OnLanguageChange;
        }
    }
}
