// Stand-in for ShapefileDataReader of NetTopologySuite.IO.ShapeFile, which NuGet does not serve
// here. It holds only the members DataManager.ImportFieldsFromShapeFile calls and hands the
// reading on to NetTopologySuite.IO.Esri.Shapefile. Ordinal 0 is the record's geometry and the
// dBASE header's field i is ordinal i + 1.
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri.Dbf.Fields;
using NetTopologySuite.IO.Esri.Shapefiles.Readers;

namespace NetTopologySuite.IO
{
    public class ShapefileDataReader : IDisposable
    {
        private readonly ShapefileReader reader;

        public ShapefileDataReader(string filename, GeometryFactory geometryFactory)
        {
            reader = Esri.Shapefile.OpenRead(filename, new ShapefileReaderOptions { Factory = geometryFactory });
            DbaseHeader = new DbaseFileHeader(reader.Fields);
        }

        public DbaseFileHeader DbaseHeader { get; }

        /// <summary>
        /// The geometry of the record that the last Read moved to.
        /// </summary>
        public Geometry Geometry => reader.Geometry;

        public bool Read() => reader.Read();

        public bool IsDBNull(int i) => i == 0 ? Geometry == null : reader.Fields[i - 1].IsNull;

        public string GetString(int i) => i == 0 ? Geometry.AsText() : reader.Fields[i - 1].Value?.ToString();

        public void Dispose() => reader.Dispose();
    }

    /// <summary>
    /// The attribute columns of the shapefile's .dbf file.
    /// </summary>
    public class DbaseFileHeader
    {
        public DbaseFileHeader(DbfFieldCollection fields)
        {
            Fields = fields;
        }

        public DbfFieldCollection Fields { get; }

        public int NumFields => Fields.Count;
    }
}
