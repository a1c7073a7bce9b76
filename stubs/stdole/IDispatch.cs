// Stand-in for the OLE automation interface IDispatch, which NuGet's stdole package lacks.
// Visual Studio's tool windows are COM objects; the tool window declares this interface and the
// COM runtime supplies its implementation.
using System.Runtime.InteropServices;

namespace stdole
{
    [ComImport]
    [Guid("00020400-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDispatch
    {
    }
}
