using System.Runtime.CompilerServices;

// 007 (in the Aras assembly) builds on 008's menu and point wrappers, whose constructors are internal,
// and on VaultFileCellImageLoader.GetImageA.
[assembly: InternalsVisibleTo("Aras")]
