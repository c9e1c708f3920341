/*
 * Abstract softkey holding a name, title, description and image; subclasses implement Load,
 * Dispose and Action. The static mode flags are shared by every softkey.
 */
using System;
using GapiDrawNet;

namespace Infinity
{
    public abstract class ASoftkey : IDisposable
    {
        public static bool EditMode = false;
        public static bool DeleteMode = false;

        public string Name = "";
        public string Title = "";
        public string Description = "";

        public GapiRgbaSurface Image = null;

        public abstract void Load();
        public abstract void Dispose();
        public abstract void Action();
    }
}
