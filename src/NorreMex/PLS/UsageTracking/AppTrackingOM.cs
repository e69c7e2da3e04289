using System;
using System.Xml;
using System.Collections; // ArrayList, Hashtable
using System.Text.RegularExpressions; // Regex
using System.IO; // FileStream, MemoryStream, SeekOrigin
using System.Xml.Serialization; // XmlSerializer
using System.Net; // IPAddress

using NorreMex.App.ElteLin;
using NorreMex.App.ElteLin.HPDevice;
using NorreMex.App.HPTools.HPDebug;

using USAGELOGLib;

namespace NorreMex.PLS.UsageTracking {
  /// <remarks/>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
  [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.hp.com/schemas/imaging/pls/dev/1.0", IsNullable=false)]
  public class AppTrackingPage {

    private AppTrackingDefinition[] appTrackingField;

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("AppTracking")]
    public AppTrackingDefinition[] AppTracking {
      get {
        return this.appTrackingField;
      }
      set {
        this.appTrackingField = value;
      }
    }
  }

  /// <remarks/>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hp.com/schemas/imaging/pls/dev/1.0")]
  public class AppTrackingDefinition {

    private string appPathField;

    private string productNameField;

    private string productSerialNumberField;

    private int pagesPrintedField;
	
    /// <remarks/>
    public string AppPath {
      get {
        return this.appPathField;
      }
      set {
        this.appPathField = value;
      }
    }



    /// <remarks/>
    public string ProductName {
      get {
        return this.productNameField;
      }
      set {
        this.productNameField = value;
      }
    }
    
    /// <remarks/>
    public string ProductSerialNumber {
      get {
        return this.productSerialNumberField;
      }
      set {
        this.productSerialNumberField = value;
      }
    }

    /// <remarks/>
    public int PagesPrinted {
      get {
        return this.pagesPrintedField;
      }
      set {
        this.pagesPrintedField = value;
      }
    }
  }
  /// <summary>
  /// Logs the application tracking records reported by a device
  /// </summary>
  internal class AppTracking
  {
      /// <summary>
      /// AppTracking constructor
      /// </summary>
      /// <param name="device">The ClientDevice that is being addressed.</param>
      /// <returns/> 
      public AppTracking( ClientDevice device )
      {
          DebugOutput.WriteLine("AppTracking::AppTracking() >> ", DebugOutput.DEBUG_LEVEL_ALWAYS);

          string reason = null;
          DynamicData dynamicData = (DynamicData)device["DynamicDeviceXML"];
          AppTrackingPage appTrackingPage = (AppTrackingPage)dynamicData.GetDynamicObject( "AppTrackingTree", -1, out reason );

          if (reason == null)
          {
              DebugOutput.WriteLine("AppTracking::info_apptracking has been recieved from the device", DebugOutput.DEBUG_LEVEL_ALWAYS);

              // A page with no tracking entries holds no array.
              AppTrackingDefinition[] aAppTraking = appTrackingPage.AppTracking ?? new AppTrackingDefinition[0];

              foreach (AppTrackingDefinition appTracking in aAppTraking)
              {
                  string productID = appTracking.ProductSerialNumber + "#" + appTracking.ProductName;

                  UsageLoggerClass SCUSlog = new UsageLoggerClass();
                  SCUSlog.Register( HPUsageLog_LogTypeEnum.HP_SCENTRIC_ACCOUNTING, productID );
                  SCUSlog.Log_BSTR( (int)HPUsageLog_BufferFlagsEnum.HP_LOG_APP_NAME, appTracking.AppPath );
                  SCUSlog.Log_LONG( (int)HPUsageLog_BufferFlagsEnum.HP_LOG_DATA, appTracking.PagesPrinted );

                  object TrackingBuff = SCUSlog.BufferedData;

                  SCUSlog.Flush();
              }
          }

          DebugOutput.WriteLine("AppTracking::AppTracking() << ", DebugOutput.DEBUG_LEVEL_ALWAYS);
      }
    }
}
