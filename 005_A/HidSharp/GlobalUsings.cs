global using HidSharp.IO;
global using HidSharp.Utility;
