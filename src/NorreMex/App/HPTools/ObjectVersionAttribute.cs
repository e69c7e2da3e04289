using System;
namespace NorreMex.App.HPTools{
    /// <summary>
    /// This annotation shows the interface version for a given set of classes
    /// that deal with the GUI.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    [Serializable]
    public class ObjectVersionAttribute : Attribute{
        private Version _version;


        /// <summary>
        /// Basic constructor that takes a String and converts it to a {@link Version}.
        /// </summary>
        public ObjectVersionAttribute(string version){
            _version = new Version(version);
        }//ObjectVersionAttribute


        public virtual Version Version {
            get {
                return _version;
            }
        }//Version
    }//ObjectVersionAttribute
}//namespace NorreMex.App.HPTools
