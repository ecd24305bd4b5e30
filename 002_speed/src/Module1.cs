/*
 * Reads and writes a single-file archive of a model made of a text header, a version string, a
 * type byte, a payload length and a compressed serialized object graph. Saving briefly sets the
 * model's archive type and the attached master surface or block, serializes and compresses the
 * whole model, writes the header and payload, then resets those fields to the document state.
 * Loading checks the header, version range and payload length before decompressing and
 * deserializing the root GbModel, and returns null when a check fails or reading throws. The
 * reload methods find an external archive, load it, merge it into a live model and move the merged
 * content into an existing master surface or block.
 */
using Dramelia;
using Dramelia.StPL;
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace speed
{
    /// <summary>
    /// Holds public fields only and has no logic of its own, so each field starts at the language
    /// default of null, false or zero.
    /// </summary>
    public class protect_data_class_managed
    {
        public string password;

        public string vender_id;

        public bool enable_vender_restriction;

        public bool enable_limit_date;

        public string limit_date;

        public int series_id;
    }

    public class CstSpeed
    {
        /// <summary>
        /// Returns the root model of an archive written by SaveMasterMaterial or SaveBlock. It
        /// returns null for a file that is too short, a wrong header, an out-of-range version or a
        /// bad payload length, or when parsing, decompression or deserialization throws. Exceptions
        /// from opening the file happen outside the try and reach the caller.
        /// </summary>
        public static GbModel LoadMasterMaterial(string fileName)
        {
            GbModel model = null;
            using (FileStream input = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                try
                {
                    using (BinaryReader binaryReader = new BinaryReader(input, StSystem.Encoding))
                    {
                        // A file of four bytes or fewer cannot hold the header string and the
                        // fields after it, so it is rejected before anything is read.
                        if ((long)binaryReader.BaseStream.Length <= 4L)
                        {
                            binaryReader.Close();
                            GbModel result = null;
                            input.Close();
                            return result;
                        }
                        string text = binaryReader.ReadString();
                        if (!string.Equals(text, "CSTModeler"))
                        {
                            binaryReader.Close();
                            GbModel result2 = null;
                            input.Close();
                            return result2;
                        }
                        // The version is written with ToString under the writer's current culture,
                        // so a comma decimal separator is normalised and the value parsed invariantly.
                        ModuleGlobals.LoadedVersion = double.Parse(binaryReader.ReadString().Replace(',', '.'), CultureInfo.InvariantCulture);
                        if (ModuleGlobals.LoadedVersion < 0.01)
                        {
                            binaryReader.Close();
                            GbModel result3 = null;
                            input.Close();
                            return result3;
                        }
                        // Archives stamped with a version above this build's ArchiveVersion are
                        // rejected, as are versions below 0.01, zero included.
                        if (ModuleGlobals.LoadedVersion > ModuleGlobals.ArchiveVersion)
                        {
                            binaryReader.Close();
                            GbModel result4 = null;
                            input.Close();
                            return result4;
                        }
                        // The type byte is read to move past it, and its value is not compared
                        // here, so archives of either kind load through both LoadMasterMaterial
                        // and LoadBlock.
                        byte b = binaryReader.ReadByte();
                        int num2 = binaryReader.ReadInt32();
                        // The payload length must fit in the bytes left after the header. For
                        // example, a 1000-byte file whose header ends at position 40 accepts at
                        // most 960, which also bounds the buffer allocated next.
                        if (num2 < 0 || (long)num2 > binaryReader.BaseStream.Length - binaryReader.BaseStream.Position)
                        {
                            binaryReader.Close();
                            GbModel result6 = null;
                            input.Close();
                            return result6;
                        }
                        int num3 = 0;
                        int num4 = 0;
                        byte[] array = new byte[num2];
                        // Reads from the FileStream until Read returns 0. Once num3 reaches num2
                        // the requested count is 0, so Read returns 0 and the loop ends. If the
                        // file runs out early, the rest of the buffer stays zero.
                        while (true)
                        {
                            num4 = input.Read(array, num3, num2 - num3);
                            if (num4 <= 0)
                            {
                                break;
                            }
                            num3 += num4;
                        }
                        binaryReader.Close();
                        // The source stream wraps the payload array without copying it, and the
                        // destination starts at twice the compressed size. Decompress writes the
                        // expanded bytes into memoryStream3, and ObjectReader then reads the root
                        // object from that stream.
                        using (MemoryStream memoryStream = new MemoryStream(array, 0, array.Length, false, true))
                        using (MemoryStream memoryStream2 = new MemoryStream(array.Length * 2))
                        {
                            MemoryStream memoryStream3 = memoryStream2;
                            long num5 = ModuleGlobals.Decompress(memoryStream3, memoryStream);
                            using (ObjectReader objectReader = new ObjectReader(memoryStream3, 100))
                            {
                                ObjectReader objectReader2 = objectReader;
                                // A root object that is not a GbModel throws InvalidCastException,
                                // which the catch below turns into a null result.
                                model = (GbModel)objectReader2.read();
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    input.Close();
                    GbModel result5 = null;
                    return result5;
                }
                input.Close();
                return model;
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool SaveMasterMaterial(string fileName, GbModel model, GbMasterSurface masterMaterial)
        {
            if (model != null && masterMaterial != null)
            {
                using (FileStream output = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    int num = 0;
                    byte[] array = null;
                    try
                    {
                        array = null;
                        num = 0;
                        // These two fields are set before serialization so that they are stored in
                        // the archive together with the model, and they are reset after the header
                        // and payload are written.
                        model.archiveType = ArchiveType.MasterSurface;
                        model.archiveMasterSurface = masterMaterial;
                        using (MemoryStream memoryStream = new MemoryStream(1048576))
                        {
                            MemoryStream memoryStream2 = memoryStream;
                            using (ObjectWriter objectWriter = new ObjectWriter(memoryStream2, model.uidCount))
                            {
                                ObjectWriter objectWriter2 = objectWriter;
                                // Calling flush and then rewinding the buffer to position zero
                                // hands Compress the complete serialized bytes from the start.
                                objectWriter2.write(model, true);
                                objectWriter2.flush();
                                memoryStream2.Flush();
                                memoryStream2.Position = 0L;
                                using (MemoryStream memoryStream3 = new MemoryStream((int)memoryStream2.Length))
                                {
                                    MemoryStream memoryStream4 = memoryStream3;
                                    // The value Compress returns is written as the payload length
                                    // field. LoadMasterMaterial reads exactly that many bytes
                                    // after the Int32, so it has to equal the length of the
                                    // compressed array.
                                    num = (int)ModuleGlobals.Compress(memoryStream4, memoryStream2);
                                    array = memoryStream4.ToArray();
                                }
                            }
                        }
                        using (BinaryWriter binaryWriter2 = new BinaryWriter(output))
                        {
                            BinaryWriter value = binaryWriter2;
                            // The field order has to match the reader: header string, version
                            // string, type byte, Int32 length, then the raw bytes. The
                            // Write(string) calls add the length prefix that ReadString expects.
                            value.Write("CSTModeler");
                            value.Write(ModuleGlobals.ArchiveVersion.ToString());
                            value.Write((byte)model.archiveType);
                            value.Write(num);
                            value.Write(array);
                            value.Flush();
                            // Restoring Document and clearing the reference returns the model to
                            // its normal state. If an exception occurs earlier, these lines are
                            // skipped and the model keeps the archive settings.
                            model.archiveType = ArchiveType.Document;
                            model.archiveMasterSurface = null;
                        }
                    }
                    catch (Exception)
                    {
                        output.Close();
                        bool result = false;
                        return result;
                    }
                    output.Close();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Block archives share the master-surface layout, so loading is delegated unchanged.
        /// </summary>
        public static GbModel LoadBlock(string fileName) => LoadMasterMaterial(fileName);

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool SaveBlock(string fileName, GbModel model, GbBlock block)
        {
            if (model != null && block != null)
            {
                using (FileStream output = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    int num = 0;
                    byte[] array = null;
                    try
                    {
                        array = null;
                        num = 0;
                        model.archiveType = ArchiveType.Block;
                        model.archiveBlock = block;
                        using (MemoryStream memoryStream = new MemoryStream(1048576))
                        {
                            MemoryStream memoryStream2 = memoryStream;
                            using (ObjectWriter objectWriter = new ObjectWriter(memoryStream2, model.uidCount))
                            {
                                ObjectWriter objectWriter2 = objectWriter;
                                objectWriter2.write(model, true);
                                objectWriter2.flush();
                                memoryStream2.Flush();
                                memoryStream2.Position = 0L;
                                using (MemoryStream memoryStream3 = new MemoryStream((int)memoryStream2.Length))
                                {
                                    MemoryStream memoryStream4 = memoryStream3;
                                    num = (int)ModuleGlobals.Compress(memoryStream4, memoryStream2);
                                    array = memoryStream4.ToArray();
                                }
                            }
                        }
                        using (BinaryWriter binaryWriter2 = new BinaryWriter(output))
                        {
                            BinaryWriter value = binaryWriter2;
                            value.Write("CSTModeler");
                            value.Write(ModuleGlobals.ArchiveVersion.ToString());
                            value.Write((byte)model.archiveType);
                            value.Write(num);
                            value.Write(array);
                            value.Flush();
                            model.archiveType = ArchiveType.Document;
                            model.archiveBlock = null;
                        }
                    }
                    catch (Exception)
                    {
                        output.Close();
                        bool result = false;
                        return result;
                    }
                    output.Close();
                    return true;
                }
            }
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool ReloadExternalMasterMaterial(GbMasterSurface masterMaterial, GbModel model, string modelFileName)
        {
            string text = masterMaterial.externalFile;
            // When the stored path does not exist, the same file name is tried in modelFileName's
            // directory. For example, lib/wood.dat with model proj/a.dat gives proj/wood.dat. If
            // that file is missing too, the path is cleared. When the directory name is empty or
            // absent, the stored path is kept as it is.
            if (!string.IsNullOrEmpty(text) && !File.Exists(text))
            {
                string directoryName = Path.GetDirectoryName(modelFileName);
                if (!string.IsNullOrEmpty(directoryName) && Directory.Exists(directoryName))
                {
                    text = Path.Combine(directoryName, Path.GetFileName(text));
                    if (!File.Exists(text))
                    {
                        text = "";
                    }
                }
            }
            if (!string.IsNullOrEmpty(text))
            {
                GbModel model2 = LoadMasterMaterial(text);
                if (model2 != null)
                {
                    // The loaded model's master surface is merged into the live model. The merged
                    // copy is unlinked and only its material is assigned, so the existing
                    // masterMaterial object is kept and objects that refer to it see the new
                    // material.
                    GbMasterSurface gbMasterSurface = model.mergeMasterSurface(model2);
                    if (gbMasterSurface == null)
                        return false;
                    gbMasterSurface.unlink();
                    masterMaterial.material = gbMasterSurface.material;
                    return true;
                }
            }
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool ReloadExternalBlock(GbBlock block, GbModel model, string modelFileName)
        {
            string text = block.externalFile;
            if (!string.IsNullOrEmpty(text) && !File.Exists(text))
            {
                string directoryName = Path.GetDirectoryName(modelFileName);
                if (!string.IsNullOrEmpty(directoryName) && Directory.Exists(directoryName))
                {
                    text = Path.Combine(directoryName, Path.GetFileName(text));
                    if (!File.Exists(text))
                    {
                        text = "";
                    }
                }
            }
            if (!string.IsNullOrEmpty(text))
            {
                GbModel model2 = LoadBlock(text);
                if (model2 != null)
                {
                    // mergeBlock also receives the resolved path. The merged block is unlinked and
                    // its position is copied. The target's old children are removed before the
                    // merged children are moved in, so the block ends up holding only the reloaded
                    // content, and it is then marked as linked.
                    GbBlock gbBlock = model.mergeBlock(model2, text);
                    if (gbBlock != null)
                    {
                        gbBlock.unlink();
                        block.position = gbBlock.position.copy();
                        block.removeAll();
                        gbBlock.moveChildren(block);
                        block.isLinked = true;
                        return true;
                    }
                }
            }
            return false;
        }
    }
}

/// <summary>
/// Subclasses ObjectReader with two constructors that pass their arguments straight to the base and
/// add no behaviour of their own.
/// </summary>
internal class ArchiveReader : ObjectReader
{
    public ArchiveReader(Stream stream, StObject root, int uidCapacity) : base(stream, root, uidCapacity)
    {
    }

    public ArchiveReader(Stream stream, int uidCapacity) : base(stream, uidCapacity)
    {
    }
}
