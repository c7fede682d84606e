// Stand-in for the _Microsoft.Android.Resource.Designer assembly a .NET for Android build generates: the bases of the app's Resource classes.
namespace _Microsoft.Android.Resource.Designer
{
	public class Resource
	{
	}

	public class ResourceConstant
	{
	}
}
