// Namespaces the player's files name in their usings and that hold nothing the player uses.
namespace EMSMarquee { }
namespace EMSPlugins { }
namespace EmsScreenLib { }
namespace JalvoZo.Providers { }
