using System;
using System.Collections.Generic;
using System.Xml;

namespace QAITBase
{
	/// <summary>
	/// AdapterDescribe holds what the adapters offer: platforms, the programs on each platform and
	/// the features of each program, each feature with the GUID of the adapter that launches it.
	/// Its XML is the description file and what each adapter's Describe returns (see the README).
	/// </summary>
	public class AdapterDescribe
	{
		private XmlDocument FDocument = new XmlDocument();

		/// <summary>
		/// Creates an empty description.
		/// </summary>
		public AdapterDescribe()
		{
			FDocument.AppendChild(FDocument.CreateElement("Describe"));
		}

		/// <summary>
		/// Adds the programs of one adapter's description to their platforms in this description.
		/// </summary>
		/// <param name="xml">The description XML of an adapter.</param>
		public void AddXML(string xml)
		{
			XmlDocument added = new XmlDocument();
			added.LoadXml(xml);

			foreach (XmlElement addedPlatform in added.DocumentElement.SelectNodes("Platform"))
			{
				XmlElement platform = null;

				foreach (Platform existing in Platforms)
				{
					if (existing.IsNamed(addedPlatform.GetAttribute("Name")))
					{
						platform = existing.Element;
					}
				}
				if (platform == null)
				{
					platform = (XmlElement) FDocument.DocumentElement.AppendChild(FDocument.CreateElement("Platform"));
					platform.SetAttribute("Name", addedPlatform.GetAttribute("Name"));
				}

				foreach (XmlNode program in addedPlatform.SelectNodes("Program"))
				{
					platform.AppendChild(FDocument.ImportNode(program, true));
				}
			}
		}

		/// <summary>
		/// The whole description as XML.
		/// </summary>
		public string XML
		{
			get
			{
				return FDocument.OuterXml;
			}
		}

		/// <summary>
		/// The described platforms.
		/// </summary>
		public List<Platform> Platforms
		{
			get
			{
				List<Platform> platforms = new List<Platform>();

				foreach (XmlElement element in FDocument.DocumentElement.SelectNodes("Platform"))
				{
					platforms.Add(new Platform(element));
				}
				return platforms;
			}
		}

		/// <summary>
		/// Finds the programs named service on the platform that offer the feature, names compared
		/// without regard to case.
		/// </summary>
		/// <param name="platform">The platform.</param>
		/// <param name="service">The program or service.</param>
		/// <param name="feature">The feature; when empty, every feature of the program is kept.</param>
		/// <returns>The programs, each with only the features that fit.</returns>
		public ProgramCollection Find(string platform, string service, string feature)
		{
			ProgramCollection coll = new ProgramCollection();

			foreach (Platform plat in Platforms)
			{
				if (plat.IsNamed(platform))
				{
					foreach (XmlElement element in plat.Element.SelectNodes("Program"))
					{
						Program prog = new Program(element, feature);

						if (string.Compare(prog.ProgramName, service, true) == 0 && prog.Features.Count > 0)
						{
							coll.Add(prog);
						}
					}
				}
			}
			return coll;
		}
	}

	/// <summary>
	/// A described platform.
	/// </summary>
	public class Platform
	{
		private XmlElement FElement;

		internal Platform(XmlElement element)
		{
			FElement = element;
		}

		internal XmlElement Element
		{
			get
			{
				return FElement;
			}
		}

		internal bool IsNamed(string name)
		{
			return string.Compare(FElement.GetAttribute("Name"), name, true) == 0;
		}

		/// <summary>
		/// The programs on this platform.
		/// </summary>
		public ProgramCollection Programs
		{
			get
			{
				ProgramCollection programs = new ProgramCollection();

				foreach (XmlElement element in FElement.SelectNodes("Program"))
				{
					programs.Add(new Program(element, string.Empty));
				}
				return programs;
			}
		}
	}

	/// <summary>
	/// A list of described programs.
	/// </summary>
	public class ProgramCollection : List<Program>
	{
	}

	/// <summary>
	/// A described program or service.
	/// </summary>
	public class Program
	{
		private XmlElement FElement;
		private List<Feature> FFeatures = new List<Feature>();

		internal Program(XmlElement element, string feature)
		{
			FElement = element;

			foreach (XmlElement child in element.SelectNodes("Feature"))
			{
				if (string.IsNullOrEmpty(feature) || string.Compare(child.GetAttribute("Name"), feature, true) == 0)
				{
					FFeatures.Add(new Feature(child));
				}
			}
		}

		/// <summary>
		/// The name of the program.
		/// </summary>
		public string ProgramName
		{
			get
			{
				return FElement.GetAttribute("Name");
			}
		}

		/// <summary>
		/// The features of the program, in the order they are described.
		/// </summary>
		public List<Feature> Features
		{
			get
			{
				return FFeatures;
			}
		}

		/// <summary>
		/// How the program shows on the licensing screens.
		/// </summary>
		public LicensingInfo LicensingInfo
		{
			get
			{
				return new LicensingInfo(FElement);
			}
		}
	}

	/// <summary>
	/// A described feature of a program.
	/// </summary>
	public class Feature
	{
		private XmlElement FElement;

		internal Feature(XmlElement element)
		{
			FElement = element;
		}

		/// <summary>
		/// The name of the feature.
		/// </summary>
		public string FeatureName
		{
			get
			{
				return FElement.GetAttribute("Name");
			}
		}

		/// <summary>
		/// The GUID of the adapter that launches this feature.
		/// </summary>
		public Guid AdapterGuid
		{
			get
			{
				return new Guid(FElement.GetAttribute("AdapterGuid"));
			}
		}
	}

	/// <summary>
	/// How a program shows on the licensing screens.
	/// </summary>
	public class LicensingInfo
	{
		private XmlElement FElement;

		internal LicensingInfo(XmlElement element)
		{
			FElement = element;
		}

		/// <summary>
		/// False when the program is hidden from the licensing screens.
		/// </summary>
		public bool Visible
		{
			get
			{
				return FElement.GetAttribute("LicensingVisible") != "false";
			}
			set
			{
				FElement.SetAttribute("LicensingVisible", value ? "true" : "false");
			}
		}
	}
}
