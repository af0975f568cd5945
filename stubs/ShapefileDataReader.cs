// Stand-in for ShapefileDataReader of NetTopologySuite.IO.ShapeFile, which NuGet does not serve
// here. It holds only the members DataManager.ImportFieldsFromShapeFile calls and hands the
// reading on to NetTopologySuite.IO.Esri.Shapefile. Field indexes are those of the dBASE header.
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

        public bool IsDBNull(int i) => reader.Fields[i].IsNull;

        public string GetString(int i) => reader.Fields[i].Value?.ToString();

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
