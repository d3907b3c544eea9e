/*
 * Packs files into one in-memory ZIP archive and returns its bytes, with one entry per
 * DocFileResult in enumeration order.
 */
using ComponentsCommon.Models;
using ICSharpCode.SharpZipLib.Zip;
using System.Collections.Generic;
using System.IO;

namespace CrsWeb.Utility
{
    /// <summary>
    /// Вспомагательный класс
    /// </summary>
    public static class Utils
    {
        public static byte[] Packing(IEnumerable<DocFileResult> fileInfos)
        {
            MemoryStream outputMemStream = new MemoryStream();
            ZipOutputStream zipStream = new ZipOutputStream(outputMemStream);
            // Level 9 is the strongest compression. Zip64 is off, so the archive uses only the
            // classic ZIP format.
            zipStream.SetLevel(9);
            zipStream.UseZip64 = UseZip64.Off;
            foreach (DocFileResult fileResult in fileInfos)
            {
                ZipEntry newEntry = new ZipEntry(fileResult.FileName);
                // The entry name is flagged as Unicode text so non-ASCII file names are stored as
                // UTF-8.
                newEntry.IsUnicodeText = true;
                zipStream.PutNextEntry(newEntry);

                zipStream.Write(fileResult.FileData, 0, fileResult.FileData.Length);
            }

            zipStream.Finish();
            zipStream.Close();
            // MemoryStream.ToArray still works after the stream is closed, so the bytes are read
            // after the zip stream is finished and closed.
            byte[] result = outputMemStream.ToArray();
            outputMemStream.Close();
            return result;
        }
    }
}
