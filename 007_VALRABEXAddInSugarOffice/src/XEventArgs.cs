/*
 * Event data carrying only the hash code of the mail item whose inspector closed, raised by
 * XMailItem.
 */
using System;

namespace VALRABEX.AddIn.Sugar.Office
{
    public class XEventArgs : System.EventArgs
    {
        readonly int myHashCode;

        public int HashCode
        {
            get { return myHashCode; }
        }

        public XEventArgs(int hashCode)
        {
            myHashCode = hashCode;
        }

    }
}
