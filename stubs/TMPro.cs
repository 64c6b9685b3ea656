// Stand-in for TextMeshPro: a text label that keeps its text; nothing is rendered.
namespace TMPro
{
    public class TMP_Text : UnityEngine.Component { public string text; }
}
