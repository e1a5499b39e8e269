// Stand-in of the Facebook SDK example scenes' base class (Facebook.Unity.Example.MenuBase): an
// immediate-mode menu; each OnGUI draws the subclass's GetGui() and then the last result.
using UnityEngine;

namespace Facebook.Unity.Example
{
    public abstract class MenuBase : MonoBehaviour
    {
        protected string LastResponse = string.Empty;

        protected abstract void GetGui();

        protected void OnGUI()
        {
            GetGui();
            if (LastResponse != string.Empty)
                GUILayout.Label("Result: " + LastResponse);
        }

        protected void LabelAndTextField(string label, ref string text)
        {
            GUILayout.Label(label);
            text = GUILayout.TextField(text);
        }

        protected bool Button(string label)
        {
            return GUILayout.Button(label);
        }

        protected void HandleResult(IResult result)
        {
            LastResponse = result == null ? "Null Response" : result.ToString();
        }
    }
}
