using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using VALRABEX.AddIn.Sugar.Office;

namespace VALRABEX.Tests
{
    /// <summary>Reaches a form's designer fields and starts the program's own context.</summary>
    static class TestUtil
    {
        public static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
        }

        public static void Click(object form, string button)
        {
            Field<Button>(form, button).PerformClick();
        }

        /// <summary>
        /// Runs act; every modal window it opens (other than those open before) is handed to
        /// answer, which must close it.
        /// </summary>
        public static void Answering(Action act, Action<Form> answer)
        {
            Form[] before = Application.OpenForms.Cast<Form>().ToArray();
            Timer t = new Timer { Interval = 200 };
            t.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Except(before).Where(f => f.Modal).ToList())
                    answer(f);
            };
            t.Start();
            try { act(); }
            finally { t.Stop(); }
        }

        /// <summary>A fresh context over the settings stored now, as every program's Main makes it.</summary>
        public static SugarOfficeContext NewContext()
        {
            SugarOfficeContext ctx = new SugarOfficeContext();
            ctx.Init();
            return ctx;
        }
    }
}
