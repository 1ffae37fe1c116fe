/*
 * Turns spreadsheet workbooks into plain text for a text diff, and can also open two workbooks in
 * Excel with their cell differences marked. The constructor fills the inherited extension set from
 * a comma-separated setting, and IsOpen and IsCompare check against that set. Compare reads each
 * file through GetText, using NPOI, and passes the two texts to the inherited CompareText. Open
 * drives Excel through NetOffice when the app setting is 0 and otherwise falls back to the base
 * class's external tool. Each method logs a failure and records it in Common.Error.Message.
 */
using System;

namespace ObmeLix.Office
{
	public class MSExcel : MSOffice
	{
		public MSExcel(Setting.UserSettingData user, Setting.SystemSettingData system) : base(user, system)
		{
			foreach (string ext in this.system.MSOfficeExcelExts.Split(','))
			{
				// Dots are trimmed and the text is lowercased, so ".XLSX" is stored as "xlsx", the
				// same form IsOpen looks up.
				this.exts.Add(ext.Trim('.').ToLower());
			}
		}

		public override Common.TLDiffText[] Compare(string filepath1, string filepath2)
		{
			try
			{
				string text1 = this.GetText(filepath1);
				if (string.IsNullOrEmpty(text1))
					text1 = string.Empty;
				string text2 = this.GetText(filepath2);
				if (string.IsNullOrEmpty(text2))
					text2 = string.Empty;

				// Two empty texts give null rather than an empty diff; an unreadable file gives null
				// through the catch below.
				if (string.IsNullOrEmpty(text1) && string.IsNullOrEmpty(text2))
					return null;

				return this.CompareText(text1, text2);
			}
			catch (Exception exception)
			{
				Common.Log.WriteLine(exception.ToString());
				Common.Error.Message = exception.Message;
				return null;
			}
		}

		/// <summary>
		/// Output is each sheet's name on its own line, then one line per present row, with each
		/// cell's text followed by four spaces. Missing rows and cells are skipped without a
		/// placeholder, so a gap moves later cells left. For example, sheet "S" holding "a" and "b"
		/// gives "S", a newline, "a    b    " and a newline.
		/// </summary>
		private string GetText(string filepath)
		{
			try
			{
				string text = string.Empty;
				using (var file = System.IO.File.Open(filepath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
				{
					NPOI.SS.UserModel.IWorkbook book = null;
					// Any path not ending in "x", in either case, is read as the legacy binary format.
					if (!filepath.EndsWith("x", StringComparison.OrdinalIgnoreCase))
						book = new NPOI.HSSF.UserModel.HSSFWorkbook(file);
					else
						book = new NPOI.XSSF.UserModel.XSSFWorkbook(file);

					for (var index = 0; index < book.NumberOfSheets; index++)
					{
						var sheet = book.GetSheetAt(index);
						if (sheet == null)
							continue;

						text += sheet.SheetName + System.Environment.NewLine;

						var rowMax = sheet.LastRowNum;
						// LastRowNum is the index of the last row, so the loop uses <=.
						// LastCellNum is one past the last cell, so the column loop uses <.
						for (int y = 0; y <= rowMax; y++)
						{
							var row = sheet.GetRow(y);
							if (row == null)
								continue;

							var colMax = row.LastCellNum;
							for (int x = 0; x < colMax; x++)
							{
								var cell = row.GetCell(x);
								if (cell == null)
									continue;

								// Only the top-left cell of a merged region adds its text and
								// separator. The other cells in the region add nothing. The region
								// is found by scanning every merged region in the sheet.
								if (cell.IsMergedCell)
								{
									var count = sheet.NumMergedRegions;
									for (int c = 0; c < count; c++)
									{
										var region = sheet.GetMergedRegion(c);
										if (region.IsInRange(cell.RowIndex, cell.ColumnIndex))
										{
											if (cell.RowIndex == region.FirstRow && cell.ColumnIndex == region.FirstColumn)
											{
												text += cell.ToString() + "    ";
												break;
											}
										}
									}
								}
								else
								{
									text += cell.ToString() + "    ";
								}
							}
							text += System.Environment.NewLine;
						}
					}
				}
				return text;
			}
			catch (Exception exception)
			{
				Common.Log.WriteLine(exception.ToString());
				Common.Error.Message = exception.Message;
				// Rethrowing sends the exception on to Compare, whose catch logs it a second time
				// and returns null.
				throw;
			}
		}

		/// <summary>
		/// ファイルを外部比較アプリで開く
		/// </summary>
		/// <param name="filepath1">比較対象ファイルパス1</param>
		/// <param name="filepath2">比較対象ファイルパス2</param>
		/// <returns></returns>
		public override bool Open(string filepath1, string filepath2)
		{
			try
			{
				// Setting 0 annotates the workbooks in Excel itself. Any other value goes to the
				// base class's external-tool launch.
				var isExcel = (user.MSOfficeCompareApp == 0);
				if (isExcel)
				{
					using (var app = new NetOffice.ExcelApi.Application())
					{
						// filepath2 opens first, read-only, as book1, and every note is written on
						// its cells. filepath1 becomes book2, the other side of each comparison.
						using (var book1 = app.Workbooks.Open(filepath2, 0, true))
						{
							if (book1 == null)
								return false;

							using (var book2 = app.Workbooks.Open(filepath1, 0, true))
							{
								if (book2 == null)
									return false;

								// Sheets are paired by name. A sheet that doesn't resolve to a
								// Worksheet in book2 is skipped.
								foreach (NetOffice.ExcelApi.Worksheet sheet1 in book1.Sheets)
								{
									NetOffice.ExcelApi.Worksheet sheet2 = book2.Sheets[sheet1.Name] as NetOffice.ExcelApi.Worksheet;
									if (sheet2 == null)
										continue;

									var range1 = sheet1.Cells.SpecialCells(NetOffice.ExcelApi.Enums.XlCellType.xlCellTypeLastCell);
									if (range1 == null)
										continue;

									var range2 = sheet2.Cells.SpecialCells(NetOffice.ExcelApi.Enums.XlCellType.xlCellTypeLastCell);
									if (range2 == null)
										continue;


									// The scan covers the larger of the two used areas. If one
									// last cell is at row 3, column 2 and the other at row 5,
									// column 4, rows 1–5 and columns 1–4 are checked. A cell past
									// a sheet's own last cell counts as empty.
									for (int row = 1; row <= Math.Max(range1.Row, range2.Row); row++)
									{
										for (int col = 1; col <= Math.Max(range1.Column, range2.Column); col++)
										{
											var cell1 = (row <= range1.Row && col <= range1.Column) ? sheet1.Cells[row, col] : null;
											var cell2 = (row <= range2.Row && col <= range2.Column) ? sheet2.Cells[row, col] : null;

											var val1 = (cell1 != null && cell1.Value != null) ? cell1.Value.ToString() : string.Empty;
											var val2 = (cell2 != null && cell2.Value != null) ? cell2.Value.ToString() : string.Empty;

											string t1;
											string t2;
											// Raw values are compared first. If they match, the
											// displayed text is compared instead, so the same
											// value shown under different formats still counts as
											// a difference.
											if (val1 != val2)
											{
												t1 = val1;
												t2 = val2;
											}
											else
											{
												t1 = (cell1 != null && cell1.Text != null) ? cell1.Text.ToString() : string.Empty;
												t2 = (cell2 != null && cell2.Text != null) ? cell2.Text.ToString() : string.Empty;
											}

											if (t1 != t2)
											{
												// Past sheet1's used range the note goes on its empty cell.
												var range = cell1 ?? sheet1.Cells[row, col];
												// In a merged area the note goes to its top-left
												// cell.
												if (range.MergeCells is bool && (bool)range.MergeCells)
												{
													range = sheet1.Cells[range.MergeArea.Row, range.MergeArea.Column];
												}

												// "Del" holds filepath1's text and "Add" holds
												// filepath2's. Old "10" and new "12" give "Del:10",
												// a newline, then "Add:12". A cleared cell gives
												// only "Del:10".
												string txt1 = !string.IsNullOrEmpty(t2) ? string.Format("Del:{0}", t2) : string.Empty;
												string txt2 = !string.IsNullOrEmpty(t1) ? string.Format("Add:{0}", t1) : string.Empty;
												if (!string.IsNullOrEmpty(txt1) && !string.IsNullOrEmpty(txt2))
												{
													txt1 = txt1 + System.Environment.NewLine;
												}

												if (range.Comment == null)
												{
													range.AddComment(txt1 + txt2);
												}
												else
												{
													// When a cell already has a note, the new lines are
													// added to it, so several differences in one merged
													// area collect on one note.
													range.Comment.Text(range.Comment.Text() + System.Environment.NewLine + txt1 + txt2);
												}
												range.Comment.Visible = true;
											}
										}
									}
								}

								app.Windows.CompareSideBySideWith(book1.Name);

								// Marking both workbooks as saved lets them close without a save
								// prompt for the added notes.
								book2.Saved = true;
							}

							book1.Saved = true;
						}

						app.Windows.ResetPositionsSideBySide();
						app.Windows.SyncScrollingSideBySide = true;

						app.Visible = true;
					}
					return true;
				}
				return base.Open(filepath1, filepath2);
			}
			catch (Exception exception)
			{
				Common.Log.WriteLine(exception.ToString());
				Common.Error.Message = exception.Message;
				return false;
			}
		}
	}
}
