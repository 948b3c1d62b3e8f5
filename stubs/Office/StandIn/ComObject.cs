// Stand-in for the Office host programs: the base of every stand-in Office object.
// On Windows each Office object is a COM object; ComRelease.Marshal treats instances of this class as released COM objects.
namespace OfficeStandIn
{
    public abstract class ComObject
    {
    }
}
