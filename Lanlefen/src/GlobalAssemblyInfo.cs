using System.Resources;
using System.Reflection;
using System.Runtime.InteropServices;
using AssemblyCommons;

// Information about this assembly is defined by the following
// attributes. 
//
// change them as needed.

[assembly: AssemblyTitle("InfoLanlefen HyperSwing product line")]
[assembly: AssemblyCompany("Lanlefen AG")]
[assembly: AssemblyProduct("HyperSwing 8")]
[assembly: AssemblyCopyright("Copyright © 2016 Lanlefen AG. All Rights Reserved.")]

// This is the informational version, in the Help, resource files, that is exposed in the GUI.
[assembly: AssemblyInformationalVersion("3.1.0.0")]

[assembly: AssemblyCommitHash("1da2c67")]

[assembly: NeutralResourcesLanguage("en-US", UltimateResourceFallbackLocation.Satellite)]

[assembly: ComVisible(false)]
