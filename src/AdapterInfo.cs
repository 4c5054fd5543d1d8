using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections;
using Microsoft.Win32;
using QAITBase;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Windows.Forms;

namespace QAITBase
{
	#region AdapterInfo
	/// <summary>
	/// This class is used internally to handle what version of what adapter.
	/// </summary>
	internal class AdapterInfo
	{
		private string FGuid;

		public string Guid
		{
			get
			{
				return FGuid;
			}
			set
			{
				FGuid = value;
			}
		}

		private Version FVersionNumber;

		public Version VersionNumber
		{
			get
			{
				return FVersionNumber;
			}
			set
			{
				FVersionNumber = value;
			}
		}

		private string FPath;

		public string Path
		{
			get
			{
				return FPath;
			}
			set
			{
				FPath = value;
			}
		}

		private string FClassName;

		public string ClassName
		{
			get
			{
				return FClassName;
			}
			set
			{
				FClassName = value;
			}
		}

		public AdapterInfo(string guid, Version versionNumber, string path, string className)
		{
			FGuid = guid;
			FVersionNumber = versionNumber;
			FPath = path;
			FClassName = className;
		}
	}

	/// <summary>
	/// This class is used internally to pass the adapter information to QAITRegistry.DescribeAdapter
	/// </summary>
	internal class DescribeThreadHelper
	{
		/// <summary>
		/// The AdapterDescribe is shared by every adapter in one pass, and each describe adds its
		/// XML to it.
		/// </summary>
		public AdapterDescribe descr;
		public string ClassName;
		public string Path;
		public string KeyName;

		public DescribeThreadHelper(AdapterDescribe descr, string KeyName, string ClassName, string Path)
		{
			this.descr = descr;
			this.ClassName = ClassName;
			this.Path = Path;
			this.KeyName = KeyName;
		}
	}

	/// <summary>
	/// This class is used to sort the Adapters list.
	/// </summary>
	internal class guidCompare : IComparer
	{
		/// <summary>
		/// Basic IComparer
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		public int Compare(object x, object y)
		{
			// Keys are compared by their text, ignoring case, so GUID strings that differ only in
			// case are treated as the same key.
			string str1 = x.ToString();
			string str2 = y.ToString();

			return string.Compare(str1, str2, true);
		}
	}
	#endregion
}
