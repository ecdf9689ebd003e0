/*
 * Exposes to COM one Version method that returns a fixed build label string; the class holds no
 * state.
 */
using System;
using System.Runtime.InteropServices;

namespace PrinoRa {
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("7FF3737B-D35B-4270-8BF2-B0FC1FBA7DFB")]
    [ProgId("PrinoRa.ModuleVersion")]
    public class ModuleVersion : IModuleVersion {
        public string Version() {
            return "v.20180822.a";
        }
    }
}
