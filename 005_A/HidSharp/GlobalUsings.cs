global using HidSharp.IO;
global using HidSharp.Reports;
global using HidSharp.Reports.Items;
global using HidSharp.Reports.Encodings;
global using HidSharp.Utility;
