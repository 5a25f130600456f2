// TextMeshPro stand-in: TMP_InputField, the InputField editing (see UnityEngine.UI.InputFieldBase) in the TMP flavour.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : InputFieldBase { }
}
