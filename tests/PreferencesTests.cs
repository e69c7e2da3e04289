/*
 * Checks what Preferences builds from the manifest and the start path: values typed by their
 * data-type prefix; the debug options split into methods, a level and full class names; and the
 * root, defaults, products and documentation directories. A missing manifest makes loading throw.
 */
using System;
using System.IO;
using NorreMex.App.HPTools;
using Xunit;

namespace HPTools.Tests
{
    public class PreferencesTests
    {
        [Fact]
        public void ManifestValuesArriveTypedByDataType()
        {
            using (TestRoot root = new TestRoot("DebugStdOut", 1, "Flag=boolean:true", "Ratio=double:2.5",
                "Count=integer:-7", "Handle=intPtr:42", "Small=short:300", "Tiny=byte:200",
                "Text=string:plain", "Other=color:red"))
            {
                root.Load();
                // Each name=type:value entry arrives as that type; color is not one of the listed
                // types, and that value keeps its text.
                Assert.Equal(true, Preferences.GetValue("Flag"));
                Assert.Equal(2.5, Preferences.GetValue("Ratio"));
                Assert.Equal(-7, Preferences.GetValue("Count"));
                Assert.Equal(new IntPtr(42), Preferences.GetValue("Handle"));
                Assert.Equal((short)300, Preferences.GetValue("Small"));
                Assert.Equal((byte)200, Preferences.GetValue("Tiny"));
                Assert.Equal("plain", Preferences.GetValue("Text"));
                Assert.Equal("red", Preferences.GetValue("Other"));
            }
        }

        [Fact]
        public void DebugOptionsResolveToMethodsLevelAndClasses()
        {
            using (TestRoot root = new TestRoot("DebugStdOut,DebugLogFile", 3))
            {
                root.Load();
                // The comma-separated method list is split in order, and DebugObjects gives each
                // method its full namespace-qualified class name.
                Assert.Equal(new[] { "DebugStdOut", "DebugLogFile" }, (string[])Preferences.GetValue("DebugMethods"));
                Assert.Equal(3, Preferences.GetValue("DebugLevel"));
                Assert.Equal(new[] { "NorreMex.App.HPTools.HPDebug.DebugStdOut", "NorreMex.App.HPTools.HPDebug.DebugLogFile" },
                    (string[])Preferences.GetValue("DebugObjects"));
            }
        }

        [Fact]
        public void DirectoriesDeriveFromTheStartPathWithoutItsTrailingBackslash()
        {
            using (TestRoot root = new TestRoot())
            {
                // The trailing backslash is dropped from the root, so each derived directory joins
                // it with a single backslash.
                new Preferences(root.Root + "\\");
                Assert.Equal(root.Root, Preferences.GetValue("RootDirectory"));
                Assert.Equal(root.Root + @"\defaults", Preferences.GetValue("DefaultsDirectory"));
                Assert.Equal(root.Root + @"\products", Preferences.GetValue("ProductsDirectory"));
                Assert.Equal(root.Root + @"\documentation", Preferences.GetValue("FrameworkDocDirectory"));
                Assert.Equal(root.AppName, Preferences.GetValue("AppName"));
            }
        }

        [Fact]
        public void MissingManifestMakesTheConstructorThrow()
        {
            using (TestRoot root = new TestRoot())
            {
                File.Delete(root.Root + "/defaults/manifest.xml");
                // ThrowsAny accepts any IOException subtype, such as a file-not-found error.
                Assert.ThrowsAny<IOException>(() => root.Load());
            }
        }
    }
}
