// Stand-in for BBGamelib (not the real engine): the sub-namespaces that game files import but take nothing from; a namespace only reaches another assembly through a type in it.
namespace BBGamelib.BBFlash { internal class Namespace { } }
namespace BBGamelib.BBUI { internal class Namespace { } }
namespace BBGamelib.Internal { internal class Namespace { } }
namespace BBGamelib.net.sf_http { internal class Namespace { } }
