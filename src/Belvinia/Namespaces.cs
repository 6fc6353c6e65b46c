// Namespaces of the SDK that game files import without using a type from them (left from other versions of
// the SDK); each holds one internal marker so that the imports resolve.
namespace Belvinia.Utils
{
    internal static class NamespaceMarker
    {
    }
}

namespace Belvinia.Protocol
{
    internal static class NamespaceMarker
    {
    }
}

namespace Belvinia.Protocol.Inventory
{
    internal static class NamespaceMarker
    {
    }
}

namespace Belvinia.Unity.Platform
{
    internal static class NamespaceMarker
    {
    }
}

namespace Belvinia.Runtime
{
    internal static class NamespaceMarker
    {
    }
}

namespace Belvinia.Transports.Api.Data
{
    internal static class NamespaceMarker
    {
    }
}

namespace Belvinia.Rest.Controllers
{
    internal static class NamespaceMarker
    {
    }
}

namespace Belvinia.AsyncWebDLL
{
    internal static class NamespaceMarker
    {
    }
}

namespace Belvinia.Entities.Main
{
    internal static class NamespaceMarker
    {
    }
}
