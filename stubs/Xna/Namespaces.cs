// Stand-in for XNA 3.1, which no registry serves: namespaces that the game names only in using lines.
namespace Microsoft.Xna.Framework.GamerServices { internal static class NamespaceMarker { } }
namespace Microsoft.Xna.Framework.Media { internal static class NamespaceMarker { } }
namespace Microsoft.Xna.Framework.Net { internal static class NamespaceMarker { } }
namespace Microsoft.Xna.Framework.Storage { internal static class NamespaceMarker { } }
namespace Microsoft.Xna.Framework.Graphics.PackedVector { internal static class NamespaceMarker { } }
