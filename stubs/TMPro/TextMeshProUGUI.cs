// Stand-in for TMPro.TextMeshProUGUI (TextMeshPro): the UI text component.
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
