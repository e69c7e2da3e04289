namespace NorreMex.App.HPTools{
    /// <summary>
    /// <code>IHPTools_ErrorConstants</code> just contains error codes.  The main use is 
    /// that an {@link IHPTools_ErrorConstants} value can be attached to a button and when 
    /// the button is pushed, it can be decided that the subsequent error would be displayed on the 
    /// UI.
    /// </summary>
    public struct IHPTools_ErrorConstants{		
        /// <summary>
        /// <p>For generic applications, is no defined.  Should 
        /// subclass for main use.</p>
        /// 
        /// <i>Value is: <code>01</code></i>
        /// </summary>
        public static readonly string Non_Error_Event = "01";
    }//IHPTools_ErrorConstants
}//namespace NorreMex.App.HPTools
