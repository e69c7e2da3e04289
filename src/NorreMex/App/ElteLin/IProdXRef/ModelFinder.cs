using System;
using System.Collections.Specialized;
using System.IO;
using System.Xml.Serialization;

namespace NorreMex.App.ElteLin.IProdXRef
{
	/// <summary>
	/// This class represents the XML bean used by XmlSerializer to read the supported models
	/// from the products folder's ModelList.xml.
	/// </summary>
	[XmlRoot("ModelList", Namespace="", IsNullable=false)]
	public class ModelList
	{
		[XmlElement("Model", typeof(DriverListModel))]
		public DriverListModel[] Models;
	}

	/// <summary>
	/// A supported model, the model it inherits from, if any, and the drivers that serve it.
	/// </summary>
	public class DriverListModel
	{
		[XmlAttribute]
		public string name;
		[XmlAttribute]
		public string inherits;
		[XmlElement("Driver")]
		public string[] Drivers;
	}

	/// <summary>
	/// Finds the supported model that serves a printer driver.
	/// </summary>
	public class ModelFinder
	{
		private ModelList _modelList;

		public ModelFinder(string docPath)
		{
			Stream reader = new FileStream(docPath + "\\ModelList.xml", FileMode.Open, FileAccess.Read, FileShare.Read);
			try
			{
				_modelList = (ModelList) new XmlSerializer(typeof(ModelList)).Deserialize(reader);
			}
			finally
			{
				reader.Close();
			}
		}

		/// <summary>
		/// Returns the model that serves driverName, or null when no supported model does.
		/// </summary>
		public DriverListModel this[string driverName]
		{
			get
			{
				if (_modelList != null && _modelList.Models != null && driverName != null)
				{
					foreach (DriverListModel model in _modelList.Models)
					{
						if (model.Drivers != null && Array.Exists(model.Drivers,
							delegate(string driver) { return 0 == string.Compare(driver, driverName, true); }))
						{
							return model;
						}
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Maps each model that inherits to the model it inherits from.
		/// </summary>
		public NameValueCollection Parents
		{
			get
			{
				NameValueCollection parents = new NameValueCollection();
				if (_modelList != null && _modelList.Models != null)
				{
					foreach (DriverListModel model in _modelList.Models)
					{
						if (model.inherits != null)
						{
							parents[model.name] = model.inherits;
						}
					}
				}
				return parents;
			}
		}

		public void ShutDown()
		{
			_modelList = null;
		}
	}
}
