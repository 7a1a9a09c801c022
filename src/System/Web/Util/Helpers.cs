using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Permissions;
using System.Xml.Serialization;

namespace System.Web.Util
{
	/// <summary>
	/// Exposes CultureInfo.InvariantCulture under this name for code in System.Web.Util.
	/// </summary>
	internal class Helpers
	{
		public static readonly CultureInfo InvariantCulture = CultureInfo.InvariantCulture;
	}


}
