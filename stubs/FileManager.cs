// Stand-in for the host program's file manager: where its XML settings files lie, and the
// stage settings that DIGraphics deserializes. Not the host program's code.
using System;
using System.IO;

namespace FileManager
{
    public enum XMLFile
    {
        StageSettings
    }

    /// <summary>
    /// Pixels per micron of each objective, negative as the stage settings file keeps them.
    /// </summary>
    public class stageSerializer
    {
        public float CoefficientObjective2X;
        public float CoefficientObjective4X;
        public float CoefficientObjective10X;
        public float CoefficientObjective20X;
        public float CoefficientObjective40X;
        public float CoefficientObjective60X;
        public float CoefficientObjective100X;
    }

    public class Files
    {
        // The program's own folder, where the settings files are copied.
        public string Folder = AppDomain.CurrentDomain.BaseDirectory;

        public string GetXMLFilename(XMLFile file, bool unused)
        {
            return Path.Combine(Folder, file.ToString() + ".xml");
        }
    }
}
