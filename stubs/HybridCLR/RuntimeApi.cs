// Stand-in for the HybridCLR plug-in: the game's code is already compiled in, so AOT metadata is only checked to be an assembly image.
using System;
using System.IO;
using System.Reflection.PortableExecutable;

namespace HybridCLR
{
    public enum HomologousImageMode { SuperSet = 1 }

    public enum LoadImageErrorCode
    {
        OK = 0, BAD_IMAGE
    }

    public static class RuntimeApi
    {
        public static LoadImageErrorCode LoadMetadataForAOTAssembly(byte[] dllBytes, HomologousImageMode mode)
        {
            if (dllBytes == null || dllBytes.Length == 0) return LoadImageErrorCode.BAD_IMAGE;
            try
            {
                using var pe = new PEReader(new MemoryStream(dllBytes));
                return pe.HasMetadata ? LoadImageErrorCode.OK : LoadImageErrorCode.BAD_IMAGE;
            }
            catch (BadImageFormatException)
            {
                return LoadImageErrorCode.BAD_IMAGE;
            }
        }
    }
}
