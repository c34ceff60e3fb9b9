/*
 * Turns a text template into a CSV file: the template's {BEGIN_DATA}/{END_DATA} block is filled
 * once per data section, and its {BEGIN_ROW}/{END_ROW} block once per record of that section.
 * Values come from markup filled first by the export itself, then by each section, then by each
 * record. GetDataType and ReadTemplateContents inspect a template without throwing. CreateFile
 * reads the template, builds the whole output in memory, writes it in one call and reports any
 * failure as false. All numbers are formatted with one culture format that is cached on first use.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace VALTABEX.Project.Data.Export
{  
    public class CsvExport : ExportBase
    {
        /// <summary>
        /// Appended after each filled section. The two line breaks separate sections, and the empty
        /// token pair gives the next section a {BEGIN_DATA}/{END_DATA} block to fill. The copy left
        /// after the last section is removed before writing.
        /// </summary>
        public static String ADD_SECTION_INDICATOR = Environment.NewLine + Environment.NewLine + "{BEGIN_DATA}{END_DATA}";

        #region Fields

        static NumberFormatInfo _NumberFormat;

        #endregion

        /// <summary>
        ///     /// Initializes a new instance of the CSVExport class. 
        /// </summary>
        public CsvExport()
        {
            ExportType = ExportType.Csv;
        }

        #region Properties

        /// <summary>
        /// Taken from CurrentCulture on first read and then kept for the life of the process, so a
        /// later culture change does not alter how numbers are written.
        /// </summary>
        static NumberFormatInfo NumberFormat
        {
            get
            {
                if (_NumberFormat == null)
                {
                    _NumberFormat = CultureInfo.CurrentCulture.NumberFormat;
                }
                return _NumberFormat;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// History is tested before Meter, so a template holding both markups counts as History. A
        /// missing, unreadable or unmarked template gives Unknown.
        /// </summary>
        internal static DataType GetDataType(string templateFile)
        {
            DataType result = DataType.Unknown;

            try
            {
                string templateContents = ReadTemplateContents( templateFile );

                if (templateContents.Contains(DATA_TYPE_MARKUP_HISTORY))
                {
                    result = DataType.History;
                }
                else if (templateContents.Contains(DATA_TYPE_MARKUP_METER))
                {
                    result = DataType.Meter;
                }
            }
            catch( Exception ex )
            {
                Console.WriteLine(ex.Message);

                if( ex.InnerException != null )
                {
                    Console.WriteLine(ex.InnerException.Message);
                }
            }
            return result;
        }

        /// <summary>
        /// An empty string is returned for a missing or unreadable file.
        /// </summary>
        public static string ReadTemplateContents( string templateFile )
        {
            string result = string.Empty;

            try
            {
                // File.Exists returns false for a null, empty or inaccessible path, so those cases
                // give the empty result without reaching the catch.
                if( File.Exists( templateFile ) )
                {
                    result = ReadTemplate( templateFile );
                }
            }
            catch( Exception ex )
            {
                Console.WriteLine(ex.Message);

                if(ex.InnerException != null)
                {
                    Console.WriteLine(ex.InnerException.Message);
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the whole template; FileShare.ReadWrite lets it be read while another process has
        /// it open for writing. A read error reaches the caller.
        /// </summary>
        static string ReadTemplate( string templateFile )
        {
            using( FileStream reader = new FileStream( templateFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite ) )
            {
                using( StreamReader readString = new StreamReader( reader ) )
                {
                    return readString.ReadToEnd();
                }
            }
        }

        public override bool CreateFile(string outputFile)
        {
            bool result = false;

            try
            {                
                // A missing template is raised here so the catch below logs a named message and
                // CreateFile returns false without writing any output.
                if (!File.Exists(TemplateFile)) throw new FileNotFoundException("Template not found", TemplateFile);
                string templateContents = ReadTemplate(TemplateFile);
                StringBuilder formatedContents = new StringBuilder(templateContents);

                // Type markup only serves GetDataType and must not appear in the output.
                formatedContents.Replace(DATA_TYPE_MARKUP_HISTORY, string.Empty);
                formatedContents.Replace(DATA_TYPE_MARKUP_METER, string.Empty);

                // The section and row templates are copied out before the export's own markup is
                // filled. These copies therefore still hold the markup that each section and
                // record fill later.
                string section = formatedContents.FindWithTokens(@"{BEGIN_DATA}", @"{END_DATA}");
                StringBuilder sectionSB = new StringBuilder(section);
                string row = sectionSB.FindWithTokens(@"{BEGIN_ROW}", @"{END_ROW}");

                ReplaceMarkupWithValues(formatedContents, NumberFormat);

                int sectionCount = 0;

                foreach(DataSection dSection in Sections)
                {
                    // Each section starts from a fresh copy of the section template, filled with
                    // that section's values.
                    sectionSB = dSection.ReplaceMarkupWithValues(new StringBuilder(section), NumberFormat);

                    // The row template gets the section's values once here, so each record only
                    // has its own markup left to fill.
                    string rowWithValues = dSection.ReplaceMarkupWithValues(new StringBuilder(row), NumberFormat).ToString();
                    string rows = string.Empty;
                    int count = 0;

                    foreach(DataRecord record in dSection.Records)
                    {
                        // Count is 1-based and is set before the record fills its markup, so a row
                        // can show its position: three records get 1, 2 and 3.
                        count++;
                        record.Count = count;
                        rows += record.ReplaceMarkupWithValues(new StringBuilder(rowWithValues), NumberFormat).ToString();
                        rows += Environment.NewLine;
                    }
                    // With no records, rows is empty and the trim would ask for a negative length,
                    // so the trim runs only when something was appended.
                    if(count > 0)
                    {
                        // scrub off last Environment.NewLine for CSVExports....don't need a new line at the end of the file.
                        rows = rows.Substring(0, rows.Length - Environment.NewLine.Length);
                    }

                    // The filled rows take the place of this section's row block.
                    sectionSB = sectionSB.ReplaceWithTokens(@"{BEGIN_ROW}", @"{END_ROW}", rows);

                    sectionCount++;

                    // The filled section replaces the current data block, and the appended
                    // indicator opens a fresh block for the next section.
                    formatedContents = formatedContents.ReplaceWithTokens(@"{BEGIN_DATA}", @"{END_DATA}", sectionSB.ToString());
                    formatedContents.Append(ADD_SECTION_INDICATOR);
                }
                // With no sections, the template's data block stays as it was. Otherwise the
                // unused indicator after the last section is removed.
                if( sectionCount > 0 )
                {
                    formatedContents.Replace( ADD_SECTION_INDICATOR, string.Empty );
                }

                // Encoding.UTF8 writes a byte order mark at the start of the file.
                File.WriteAllText(outputFile, formatedContents.ToString(), Encoding.UTF8);

                result = true;
            }
            catch(Exception ex)
            {
                // Any failure, including a missing template, is only written to the console, and
                // CreateFile returns false.
                Console.WriteLine(ex.Message);

                if(ex.InnerException != null)
                {
                    Console.WriteLine(ex.InnerException.Message);
                }
            }
            return result;
        }

        #endregion
    }
}
