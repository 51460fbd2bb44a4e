namespace Microsoft.Office.Core {
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    ///  A control in the Microsoft Office Fluent user interface with Ribbon support.The interface allows you to get the attributes of the control.
    /// </summary>
    [GuidAttribute("000C0395-0000-0000-C000-000000000046")]
    [ComImport()]
    [TypeLibTypeAttribute(((short)(4160)))]
    public interface IRibbonControl {
        
        /// <summary>
        ///  (Applies to: IRibbonControl) The string value of the id attribute for a control.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(((int)(1)))]
        string Id {
            // The member has no managed body. Calls go through COM to the control object the host
            // supplies.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [System.Runtime.InteropServices.DispIdAttribute(((int)(1)))]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }
        
        /// <summary>
        ///  (Applies to: IRibbonControl) The Idispatch interface of the object that contains a control.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(((int)(2)))]
        object Context {
            // Marshalled as IDispatch. For these hosts it is typically the window the control sits
            // in, such as an explorer or inspector.
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [System.Runtime.InteropServices.DispIdAttribute(((int)(2)))]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
            get;
        }
        
        /// <summary>
        ///  (Applies to: IRibbonControl) The string value of the tag attribute for a control.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(((int)(3)))]
        string Tag {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
            [System.Runtime.InteropServices.DispIdAttribute(((int)(3)))]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }
    }
    
    /// <summary>
    ///  An add-in that declares the ribbon markup of its control. Implement this interface to extend the Ribbon.
    /// </summary>
    [GuidAttribute("000C0396-0000-0000-C000-000000000046")]
    [ComImport()]
    [TypeLibTypeAttribute(((short)(4160)))]
    public interface IRibbonExtensibility {
        
        /// <summary>
        ///  (Applies to: IRibbonExtensibility) 
        ///            Gets the custom UI steering information for the each 
        ///            Ribbon instance.
        /// 
        ///            For example, to get the information for the instance 
        ///            with id = "004D1078_0001_0002_0003_ABCDEF123456"
        ///            *ppCustomUI is L"<customUI xmlns="http://schemas.microsoft.com/office/2006/01/customui">
        ///                              <ribbon startFromScratch="false">
        ///                                <tabs>
        ///                                  <tab id="TabFormat" insertAfterMso="TabFormat">
        ///                                    <group id="UniqueIdGroup1" label="Custom Group">
        ///                                      <button id="SampleButton" size="large" onAction="SampleButton_OnClick"
        ///                                              label="Custom Button" imageMso="InkingDialog" />
        ///                                    </group>
        ///                                  </tab>
        ///                                </tabs>
        ///                              </ribbon>
        ///                            </customUI>"
        /// </summary>
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.InternalCall, MethodCodeType=System.Runtime.CompilerServices.MethodCodeType.Runtime)]
        [System.Runtime.InteropServices.DispIdAttribute(((int)(1)))]
        string GetCustomUI([System.Runtime.InteropServices.In(), System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string RibbonID);
    }
}
