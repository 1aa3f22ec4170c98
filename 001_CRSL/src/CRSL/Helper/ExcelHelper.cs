/*
 * Converts lists of metadata records to and from Excel workbooks using ClosedXML. SerializeToExcel
 * writes one column per public property, with the property names as the header row.
 * DeserializeFromExcel reads the first worksheet back and maps columns to properties by position,
 * in the same reflected order. ReadInstallerMetadataInfoFromExcel instead finds its columns by
 * header name. Every method logs failures through WriteLineWithTimestamp rather than rethrowing,
 * and the readers return whatever rows they finished before the failure.
 */
using ClosedXML.Excel;
using CRSL.Helper.Artifacts;
using CRSL.Models;
using Helper.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace CRSL.Helper
{

	public class ExcelHelper
	{
		public static void SerializeToExcel(List<CRSLMetaDataInfo> metadataList, string filePath)
		{
			try
			{
				using (var workbook = new XLWorkbook())
				{
					var worksheet = workbook.Worksheets.Add("Sheet1");

					// Write headers
					var properties = typeof(CRSLMetaDataInfo).GetProperties();
					// Column i+1 holds property i, so the column order follows GetProperties, and
					// DeserializeFromExcel depends on that same order when it reads the values
					// back.
					for (int i = 0; i < properties.Length; i++)
					{
						worksheet.Cell(1, i + 1).Value = properties[i].Name;
					}

					// Write data
					for (int row = 0; row < metadataList.Count; row++)
					{
						for (int col = 0; col < properties.Length; col++)
						{
							// Data starts at row 2, under the header, and each value is stored as
							// its ToString text; a null property value is passed on as null rather
							// than as text.
							worksheet.Cell(row + 2, col + 1).Value = properties[col].GetValue(metadataList[row])?.ToString();
						}
					}

					// The workbook is written only here, so if any earlier step throws, nothing is
					// saved and the error is only logged below.
					workbook.SaveAs(filePath);
				}
			}
			catch (System.IO.IOException ioEx)
			{
				System.Console.Out.WriteLineWithTimestamp($"IO error in SerializeToExcel: {ioEx.Message}", SerilogLogTypes.Error);
			}
			catch (System.FormatException fmtEx)
			{
				System.Console.Out.WriteLineWithTimestamp($"Format error in SerializeToExcel: {fmtEx.Message}", SerilogLogTypes.Error);
			}
			catch (Exception ex)
			{
				System.Console.Out.WriteLineWithTimestamp($"Unexpected error in SerializeToExcel: {ex.Message}", SerilogLogTypes.Error);
			}
		}

		public static List<CRSLMetaDataInfo> DeserializeFromExcel(string filePath)
		{
			var metadataList = new List<CRSLMetaDataInfo>();
			try
			{
				using (var workbook = new XLWorkbook(filePath))
				{
					var worksheet = workbook.Worksheet(1);
					// RowsUsed leaves out empty rows, and the first used row is treated as the
					// header.
					var rows = worksheet.RowsUsed().Skip(1); // Skip header row

					var properties = typeof(CRSLMetaDataInfo).GetProperties();

					foreach (var row in rows)
					{
						var metadata = new CRSLMetaDataInfo();
						for (int i = 0; i < properties.Length; i++)
						{
							// Columns are matched to properties by position alone, so the sheet
							// must keep the layout that SerializeToExcel produces.
							var cellValue = row.Cell(i + 1).Value;
							var propertyType = properties[i].PropertyType;

							// A failed parse falls through the remaining checks to the final else,
							// so an int cell reading "abc" or a blank double? cell is set to null.
							if (propertyType == typeof(int) && int.TryParse(cellValue.ToString(), out int intValue))
							{
								properties[i].SetValue(metadata, intValue);
							}
							else if (propertyType == typeof(double?) && double.TryParse(cellValue.ToString(), out double doubleValue))
							{
								properties[i].SetValue(metadata, doubleValue);
							}
							else if (propertyType == typeof(string))
							{
								properties[i].SetValue(metadata, cellValue.ToString());
							}
							else if (propertyType == typeof(bool))
							{
								// Only the exact text "True", which bool.ToString writes on save,
								// gives true; "true" or any other text gives false.
								properties[i].SetValue(metadata, cellValue.ToString() == "True");
							}
							else
							{
								// Other types are set to null
								properties[i].SetValue(metadata, null);
							}
						}

						metadataList.Add(metadata);
					}
				}
			}
			catch (System.IO.IOException ioEx)
			{
				System.Console.Out.WriteLineWithTimestamp($"IO error in DeserializeFromExcel: {ioEx.Message}", SerilogLogTypes.Error);
			}
			catch (System.FormatException fmtEx)
			{
				System.Console.Out.WriteLineWithTimestamp($"Format error in DeserializeFromExcel: {fmtEx.Message}", SerilogLogTypes.Error);
			}
			catch (Exception ex)
			{
				System.Console.Out.WriteLineWithTimestamp($"Unexpected error in DeserializeFromExcel: {ex.Message}", SerilogLogTypes.Error);
			}
			// After an exception this list holds only the rows completed before it, so callers may
			// get a partial or empty result.
			return metadataList;
		}

		public static List<InstallerMetadataInfo> ReadInstallerMetadataInfoFromExcel(string filePath)
		{
			var InstallerMetadataInfoList = new List<InstallerMetadataInfo>();

			try
			{
				using (var workbook = new XLWorkbook(filePath))
				{
					var worksheet = workbook.Worksheet(1);
					var rows = worksheet.RowsUsed().ToList();

					// A sheet with only a header row, or with no used rows, yields an empty list.
					if (rows.Count < 2)
						return InstallerMetadataInfoList;

					// Assume first row is header
					var headerRow = rows[0];
					// Header lookup ignores case; if two columns share a name, the later column
					// wins because each assignment overwrites the earlier one.
					var headerIndices = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
					int colCount = headerRow.CellCount();
					for (int col = 1; col <= colCount; col++)
					{
						var header = headerRow.Cell(col).GetString();
						if (!string.IsNullOrWhiteSpace(header))
							headerIndices[header] = col;
					}

					foreach (var row in rows.Skip(1))
					{
						var info = new InstallerMetadataInfo();

						// A missing header leaves that property at its default; if ReleaseVersion
						// is the header of column 3, every row reads its ReleaseVersion from
						// column 3.
						if (headerIndices.TryGetValue("ReleaseDate", out int col))
							info.ReleaseDate = row.Cell(col).GetString();

						if (headerIndices.TryGetValue("ReleaseVersion", out col))
							info.ReleaseVersion = row.Cell(col).GetString();

						if (headerIndices.TryGetValue("DownloadLink", out col))
							info.DownloadLink = row.Cell(col).GetString();

						InstallerMetadataInfoList.Add(info);
					}
				}
			}
			catch (System.IO.IOException ioEx)
			{
				System.Console.Out.WriteLineWithTimestamp($"IO error in ReadInstallerMetadataInfoFromExcel: {ioEx.Message}", SerilogLogTypes.Error);
			}
			catch (System.FormatException fmtEx)
			{
				System.Console.Out.WriteLineWithTimestamp($"Format error in ReadInstallerMetadataInfoFromExcel: {fmtEx.Message}", SerilogLogTypes.Error);
			}
			catch (Exception ex)
			{
				System.Console.Out.WriteLineWithTimestamp($"Unexpected error in ReadInstallerMetadataInfoFromExcel: {ex.Message}", SerilogLogTypes.Error);
			}
			return InstallerMetadataInfoList;
		}
	}
}
