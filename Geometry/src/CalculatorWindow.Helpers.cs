/*
 * Private helpers each forward to one other class member, and a static method sets a form's
 * KeyPreview only when two integers match.
 */
using System.Windows.Forms;

namespace Geometry
{
    public partial class CalculatorWindow : System.Windows.Controls.ContentControl
    {
        internal static void SetKeyPreview(Form form, bool keyPreview, int seed, int token)
        {
            // Only token XOR seed equal to 114 sets KeyPreview, e.g. seed 100 with token 22; any
            // other pair leaves the form unchanged.
            switch (token ^ seed)
            {
                case 114:
                    form.KeyPreview = keyPreview;
                    break;
            }
        }

        private void InitializeLayout()
        {
            RefreshView2();
        }

        private void ResetState()
        {
            OnIndexChanged(-1);
        }

        private void OnActivate()
        {
            ApplyStateChanges(null, null);
        }

        private void RefreshView()
        {
            ResetCurrentItem();
        }
    }
}
