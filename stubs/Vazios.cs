// Stand-in written for this project: the namespaces Ookii.Dialogs (Ookii.Dialogs package, imported by Racon_Script)
// and UnityEngine.Experimental.Rendering (Unity, imported by Radar_Offcenter_Script); no type of theirs is used.
namespace Ookii.Dialogs { }
namespace UnityEngine.Experimental.Rendering { }
