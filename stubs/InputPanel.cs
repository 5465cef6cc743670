// Stand-in for Microsoft.WindowsCE.Forms, the soft input panel of the Windows Mobile handheld:
// only the members that the program calls. This machine has no soft input panel, so its list of
// input methods is empty.
using System.Collections.Generic;

namespace Microsoft.WindowsCE.Forms
{
    public class InputMethod
    {
        public string Name = "";
    }

    public class InputPanel
    {
        public bool Enabled = false;
        public List<InputMethod> InputMethods = new List<InputMethod>();
        public InputMethod CurrentInputMethod = null;
    }
}
