/*
 * Holds a report text and a sum-up flag, which default to an empty string and false, and
 * serializes them after the base object's fields. The order is a zero integer, then the text, then
 * the flag, and readObject reads them back in the same order.
 */
namespace Dramelia
{
    public class GbReport : GbObject
    {
        protected bool m_isSumUp;
        protected string m_report;
        public GbReport()
        {
            try
            {
                this.m_isSumUp = false;
                this.m_report = "";
            }
            catch
            {
                this.Dispose(true);
                throw;
            }
        }
        public override ObjectType objectType
        {
            get
            {
                return ObjectType.Report;
            }
        }
        public bool isSumUp
        {
            get
            {
                return this.m_isSumUp;
            }
            set
            {
                this.m_isSumUp = value;
            }
        }
        public string report
        {
            get
            {
                return this.m_report;
            }
            set
            {
                this.m_report = value;
            }
        }
        public override void writeObject(StPL.ObjectWriter writer)
        {
            base.writeObject(writer);
            // This leading value must stay before the fields so that the reader's read order still
            // matches.
            writer.write7BitEncodedInt(0);
            writer.writeString(this.m_report);
            writer.write(this.m_isSumUp);
        }
        public override void readObject(StPL.ObjectReader reader)
        {
            base.readObject(reader);
            // Reads and discards the leading value, keeping the reader aligned with the report
            // string that follows.
            reader.read7BitEncodedInt();
            this.m_report = reader.readString();
            this.m_isSumUp = reader.readBoolean();
        }
    }
}
