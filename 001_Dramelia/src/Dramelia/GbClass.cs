/*
 * GbClass adds a numeric ID, which starts at int.MinValue, and an elevation to a GbEntity, and
 * saves both after the base entity's data. writeObject writes a version number first, and
 * readObject reads elevation only for version above zero. writeToSpeed buffers both fields and
 * hands them to a block write; readFromSpeed reads them back as a length-prefixed block.
 */
using System.Runtime.InteropServices;
using System.IO;
using Dramelia.StPL;


namespace Dramelia {
public class GbClass : GbEntity
{
  protected int m_numericID = int.MinValue;
  protected double m_elevation;



  public GbClass()  // default constructor.
    { m_numericID = int.MinValue;
      m_elevation = 0.0; }

  [return: MarshalAs(UnmanagedType.U1)]
  public override bool isClass() { return true; }

  public GbClass CreateCopy() { return (GbClass)this.Clone(); }
  /// <summary>
  /// MemberwiseClone makes a shallow copy, so reference fields are shared with the original.
  /// </summary>
  public GbClass clone() { return (GbClass)this.MemberwiseClone(); }

  public GbClass(string strName)
    { this.m_numericID = int.MinValue;
      this.m_elevation = 0.0;
      bool succeeded = false;
      try {
        this.m_name = strName;
        succeeded = true;
      } finally {
        // If the name assignment does not finish, the base object is disposed before the exception
        // leaves the constructor.
        if (!succeeded)
          base.Dispose(true); } }


  public override ObjectType objectType { get { return ObjectType.Class; } }

  public int numericID { get { return m_numericID; }
    set { m_numericID = value; } }

  public double elevation { get { return m_elevation; }
    set { m_elevation = value; } }



  public override void writeObject(ObjectWriter writer) {
    base.writeObject(writer);

    writer.write7BitEncodedInt(1);

    writer.write7BitEncodedInt(this.m_numericID);
    writer.write(this.m_elevation); }


  public override void readObject(ObjectReader reader) {
    base.readObject(reader);

    int version = reader.read7BitEncodedInt();

    this.m_numericID = reader.read7BitEncodedInt();
    if (version > 0)
      this.m_elevation = reader.readDouble(); }



  public override void writeToSpeed(BinaryWriter writer) {
    base.writeToSpeed(writer);

    using (MemoryStream ms = new MemoryStream(96)) {
      using (BinaryWriter data = new BinaryWriter(ms, StSystem.Encoding)) {
        StObject.Write7BitEncodedInt(data, this.m_numericID);
        data.Write(this.m_elevation);
        StObject.WriteToBlock(data, writer); } } }


  public override void readFromSpeed(BinaryReader reader, GbModel model) {
    base.readFromSpeed(reader, model);

    int length = StObject.Read7BitEncodedInt(reader);
    // The whole block is read first, so the outer reader ends just past it even if the fields
    // inside use fewer bytes.
    MemoryStream ms = new MemoryStream(reader.ReadBytes(length));

    using (BinaryReader data = new BinaryReader(ms, StSystem.Encoding)) {
      try {
        this.m_numericID = StObject.Read7BitEncodedInt(data);
        this.m_elevation = data.ReadDouble(); }
      catch (EndOfStreamException) { }
    } }



} }
