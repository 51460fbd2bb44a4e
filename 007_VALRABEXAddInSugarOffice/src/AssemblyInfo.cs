using System;
using System.Reflection;
using System.Runtime.InteropServices;

using System.Security.Permissions;

#region AssemblyVersion
[assembly: AssemblyVersion("4.0.*")]
#endregion

#region CLSCompliance
[assembly: System.CLSCompliant(true)]
#endregion

//
// Make all exposed COM classes invisible.
//

[assembly: ComVisible(false)]
