/*
 * Wraps a GDI+ Bitmap as a model object with an optional file name, last-write time and save mode,
 * and persists it in two binary formats. readObject/writeObject use a versioned stream. In that
 * stream, save mode 0 embeds PNG bytes, and any other mode stores only a path, which passes
 * through the static m_WriteFunc and m_ReadFunc hooks. writeToSpeed/readFromSpeed use a
 * length-prefixed block that embeds PNG bytes whenever a bitmap exists. FromRFImage builds a
 * bitmap from native image data and can merge in an alpha map. postCopy clones the bitmap so that
 * a copied object does not share it.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;

using Dramelia.Lisp;
using Dramelia.StPL;

namespace Dramelia
{
    public partial class GbBitmap : GbObject
    {
        #region static function
        /// <summary>
        /// Optional hook used by writeObject. It gets the file name and the save mode by reference,
        /// returns the path to store, and may change the mode that is written after that path.
        /// </summary>
        public static DelegateWriteFilePath m_WriteFunc = null;
        /// <summary>
        /// Optional hook used by readObject only when the stored save mode is nonzero. It maps the
        /// stored path and mode to the path the image is loaded from.
        /// </summary>
        public static DelegateReadFilePath m_ReadFunc   = null;
        #endregion
        
        #region public property
        public List<GlTexture> textures;
        #endregion

        #region protected property
        protected Bitmap    m_bitmap;

        protected String    m_fileName;
        protected DateTime? m_fileTime;
        /// <summary>
        /// Value 0 means writeObject embeds the pixels as PNG. Any other value means only the path
        /// is stored and readObject reloads the image from that file.
        /// </summary>
        protected Byte      m_saveMode;

        #endregion
        
        #region copy and clone
        //コピー。
        public GbBitmap copy()
        {
            return (GbBitmap)Clone();
        }
        //複製。
        public GbBitmap clone()
        {
            // Shallow copy: the result shares the same m_bitmap instance and textures list with
            // this object.
            return (GbBitmap)MemberwiseClone();
        }
        #endregion

        #region constructor
        //Constructor。
        public GbBitmap(Bitmap bitmap, String fileName, DateTime? fileTime)
        {
            try
            {
                m_bitmap        = bitmap;
                m_fileName      = fileName;
                m_fileTime      = fileTime;
                m_saveMode      = 0;
            }
            catch
            {
                Dispose(true);
                throw;
            }
        }
        public GbBitmap(Bitmap bitmap, String fileName)
        {
            try
            {
                m_bitmap        = bitmap;
                m_fileName      = fileName;

                // If the file does not exist, m_fileTime stays null, and writeObject then records
                // no time.
                if (File.Exists(fileName))
                {
                    DateTime fileTime = File.GetLastWriteTime(fileName);
                    m_fileTime = fileTime;
                }

                m_saveMode  = 0;
            }
            catch
            {
                Dispose(true);
                throw;
            }
        }
        public GbBitmap(Bitmap bitmap)
        {
            this.m_bitmap = bitmap;
            try
            {
                m_saveMode  = 0;
            }
            catch
            {
                Dispose(true);
                throw;
            }
        }
        public GbBitmap()
        {
            try
            {
                m_saveMode  = 0;
            }
            catch
            {
                Dispose(true);
                throw;
            }
        }
        /// <summary>
        /// Without an alpha map, the decoded diffuse image is wrapped directly. Otherwise it is
        /// converted to 32 bits and its alpha channel is filled from the alpha map.
        /// </summary>
        public static unsafe GbBitmap FromRFImage(RFImage* diffuseMap, RFImage* alphaMap)
        {
            if (alphaMap == null)
            {
                return new GbBitmap(FromRFImage(diffuseMap));
            }
            // Both decoded source bitmaps are disposed when the block ends; only newMap is handed
            // to the new GbBitmap.
            using (Bitmap bmp = FromRFImage(diffuseMap), bmp1 = FromRFImage(alphaMap))
            {
                Bitmap newMap = ImageProcessor.As32Bit(bmp); ;

                newMap.SetAlpha(bmp1);

                return new GbBitmap(newMap);
            }
        }
        #endregion
      
        #region equal
        public override bool isBitmap() { return true; }
        public override ObjectType objectType { get { return ObjectType.Bitmap; } }
        #endregion
        
        #region get/set
        public Bitmap bitmap
        {
            get { return m_bitmap; }
            set { m_bitmap = value; }
        }
        public String fileName
        {
            get { return m_fileName; }
            set { m_fileName = value; }
        }
        public DateTime? fileTime
        {
            get { return m_fileTime; }
            set { m_fileTime = value; }
        }
        public Byte saveMode
        {
            get { return m_saveMode; }
            set { m_saveMode = value; }
        }
        #endregion
        
        #region Query
        public int width()
        {
            // Returns 0 instead of failing when no bitmap is held; height follows the same rule.
            return m_bitmap == null ? 0 : m_bitmap.Width;
        }
        public int height()
        {
            return m_bitmap == null ? 0 : m_bitmap.Height;
        }
        #endregion

        #region function
        public override StObject postCopy()
        {
            base.postCopy();
            // Bitmap.Clone gives the copy its own Bitmap object, so editing or disposing one
            // object's image leaves the other's intact.
            m_bitmap    = m_bitmap == null ? null : (Bitmap)m_bitmap.Clone();
            textures    = null;
            return this;
        }

        public override void writeObject(ObjectWriter writer)
        { 
            //親クラスのオブジェクトを書き込み
            base.writeObject(writer);

            // writeObject always writes version 1. readObject also accepts version 0, which has no
            // save-mode byte and always embeds the image.
            Int32 version = 1;

            writer.write7BitEncodedInt (version);

            if (m_fileName != null)
            {
                writer.write(true);

                if (m_WriteFunc != null)
                {
                    // The hook runs before the save-mode byte is written, so a mode it sets by
                    // reference is the one stored. That mode also decides whether pixel data
                    // follows.
                    string imageFilePath = m_WriteFunc(m_fileName, ref m_saveMode);
                    writer.writeString(imageFilePath);
                }
                else
                {
                    writer.writeString(m_fileName);
                }
            }
            else
            {
                writer.write(false);
            }

            if (m_fileTime != null)
            {
                writer.write(true);
                // The time is stored as a Windows file time (Int64) and restored with
                // DateTime.FromFileTime.
                writer.write(((DateTime)m_fileTime).ToFileTime());
            }
            else
            {
                writer.write(false);
            }

            writer.write(m_saveMode);

            // With a nonzero mode, no image bytes are written; the reader rebuilds the bitmap from
            // the stored path instead.
            if (m_saveMode == 0)
            {
                if (m_bitmap != null)
                {
                    writer.write(true);
                    using (MemoryStream ms = ImageProcessor.SaveMemoryStream(m_bitmap, ImageProcessor.ImageType.PNG))
                    {
                        // The PNG byte count goes first as a 7-bit encoded int, so the reader
                        // knows exactly how many bytes to take.
                        int imageDataRaw = (int)ms.Length;
                        writer.write7BitEncodedInt(imageDataRaw);

                        writer.write(ms.ToArray());
                    }
                }
                else
                {
                    writer.write(false);
                }
            }
        }
        
        public override void readObject(ObjectReader reader)
        { 
            //親クラスのオブジェクトを読み込み
            base.readObject(reader);

            Int32 version;

            version = reader.read7BitEncodedInt();

            // Version 0 layout is name flag, time flag, then bitmap flag with length and PNG
            // bytes. It has no save mode, so m_saveMode keeps its current value.
            if (version == 0)
            {
                if (reader.readBoolean())
                {
                    m_fileName = reader.readString();
                }

                if (reader.readBoolean())
                {
                    m_fileTime = DateTime.FromFileTime(reader.readInt64());
                }

                if (reader.readBoolean())
                {
                    int readLength = reader.read7BitEncodedInt();
                    using (MemoryStream ms = new MemoryStream(reader.readBytes (readLength)))
                    {
                        m_bitmap = ImageProcessor.FromStream(ms);
                    }
                }
            }
            else
            {
                if (reader.readBoolean())
                {
                    m_fileName = reader.readString();
                }

                if (reader.readBoolean())
                {
                    m_fileTime = DateTime.FromFileTime(reader.readInt64());
                }

                Byte mode;
                // The mode is kept in m_saveMode so that a later writeObject stores the same mode
                // again.
                m_saveMode = mode = reader.readByte();

                if (mode == 0)
                {
                    if (reader.readBoolean())
                    {
                        int readLength = reader.read7BitEncodedInt();
                        using (MemoryStream ms = new MemoryStream(reader.readBytes(readLength)))
                        {
                            m_bitmap = ImageProcessor.FromStream(ms);
                        }
                    }
                }
                else
                {
                    if (m_ReadFunc != null)
                    {
                        m_fileName = m_ReadFunc(m_fileName, m_saveMode);
                    }

                    // File.Exists returns false for a null or missing path. In that case a 1x1,
                    // 24-bit image with one white pixel is built, so the object still gets a
                    // bitmap.
                    if (File.Exists(m_fileName))
                    {
                        m_bitmap = ImageProcessor.FromFile(m_fileName);
                    }
                    else
                    {
                        LispImage image = new LispImage(1, 1, 24);
                        image[0, 0] = Color.White.ToArgb();
                        m_bitmap = image.bitmap();
                    }
                }
            }
        }
        #endregion

        #region Blockの読み書き
        /// <summary>
        /// Block layout is name flag and name, time flag and file time, then bitmap flag with 7-bit
        /// length and PNG bytes. These are gathered in a memory buffer and handed to
        /// StObject.WriteToBlock. Unlike writeObject, this format stores no save mode and embeds
        /// the image whenever one exists.
        /// </summary>
        public override void writeToSpeed(BinaryWriter writer)
        {
            base.writeToSpeed(writer);

            using (MemoryStream ms = new MemoryStream(96))
            {
                using (BinaryWriter bw = new BinaryWriter(ms, StSystem.Encoding))
                {
                    //ファイル名の有無
                    if (m_fileName != null)
                    {
                        bw.Write(true);

                        StObject.WriteString(bw, m_fileName);
                    }
                    else
                    {
                        bw.Write(false);
                    }

                    if (m_fileTime != null)
                    {
                        bw.Write(true);

                        bw.Write(((DateTime)m_fileTime).ToFileTime());
                    }
                    else
                    {
                        bw.Write(false);
                    }

                    if (m_bitmap != null)
                    {
                        bw.Write(true);

                        using (MemoryStream ms1 = ImageProcessor.SaveMemoryStream(m_bitmap, ImageProcessor.ImageType.PNG))
                        {
                            int imageDataRaw = (int)ms1.Length;
                            StObject.Write7BitEncodedInt(bw, imageDataRaw);

                            bw.Write(ms1.ToArray());
                        }
                    }
                    else
                    {
                        bw.Write(false);
                    }

                    StObject.WriteToBlock(bw, writer);
                }
            }
        }

        public override void readFromSpeed(BinaryReader reader, GbModel model)
        {
            base.readFromSpeed(reader, model);

            // The whole block is taken by its 7-bit length prefix, so the fields are parsed from a
            // private buffer. A short or malformed block therefore cannot consume bytes that
            // belong to the next object.
            int length = StObject.Read7BitEncodedInt(reader);
            using (MemoryStream ms = new MemoryStream(reader.ReadBytes(length)))
            {
                using (BinaryReader br = new BinaryReader(ms, StSystem.Encoding))
                {
                    // If the block ends early, the EndOfStreamException is swallowed, and any
                    // field not yet read keeps its previous value.
                    try
                    {
                        if (br.ReadBoolean())
                        {
                            m_fileName = StObject.ReadString(br);
                        }

                        if (br.ReadBoolean())
                        {
                            m_fileTime = DateTime.FromFileTime(br.ReadInt64());
                        }

                        if (br.ReadBoolean())
                        {
                            int readLength = StObject.Read7BitEncodedInt(br);
                            using (MemoryStream ms1 = new MemoryStream(br.ReadBytes(readLength)))
                            {
                                m_bitmap = ImageProcessor.FromStream(ms1);
                            }
                        }
                    }
                    catch (EndOfStreamException)
                    {
                    }
                }
            }
        }
        #endregion
    }
}
