/*
 * Exposes the generated Android resource-ID constants under the app namespace through an empty
 * subclass.
 */
using Android.Runtime;
using System.Diagnostics.CodeAnalysis;

namespace mivalix.RenmeNex.App;

[SuppressMessage("ApiDesign", "RS0016:Add public types and members to the declared API", Justification = "<Pending>")]
public class Resource : global::_Microsoft.Android.Resource.Designer.ResourceConstant
{
}
