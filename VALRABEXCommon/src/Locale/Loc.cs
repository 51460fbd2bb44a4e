using System;
using System.Windows.Forms;

namespace VALRABEX.Common.Locale
{
    /// <summary>
    /// Localizes a form or control: each control's text is looked up as "name.ControlName".
    /// </summary>
    public class Loc
    {
        public static void Localize(Control control, string name)
        {
            foreach (Control c in control.Controls)
            {
                string t = String.IsNullOrEmpty(c.Name) ? c.Text : ml.ml_string(name + "." + c.Name, c.Text);
                if (t != c.Text)
                    c.Text = t;
                Localize(c, name);
            }
        }
    }
}
