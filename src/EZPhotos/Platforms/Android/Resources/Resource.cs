/*
 * Makes the designer base class's members reachable as EZPhotos.Resource through inheritance.
 */
namespace EZPhotos;

public class Resource : _Microsoft.Android.Resource.Designer.Resource
{
}
