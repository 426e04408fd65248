using System;
using System.IO;
using System.IO.Compression;

namespace DravaTor.C.Moduls
{
	/// <summary>
	/// This class represents NGEXCEL2.LIC.
	/// </summary>
	public class Excel2
	{
		private string path;
		private Aspose.Excel.Excel excel;
		private Aspose.Excel.Worksheet sheet;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="path">Physical path to the Excel file.</param>
		/// <param name="rootpath">Physical path to the root of this DravaTor.</param>
		public Excel2(
			string path,string rootpath)
		{
			// rootpath must end with a directory separator, because the file name is appended
			// directly.
			string vFileName = rootpath + "Config\\Aspose.Excel.lic";
			if(File.Exists(vFileName)) 
				new Aspose.Excel.License().SetLicense(vFileName);

			this.excel = new Aspose.Excel.Excel();
			// The path is stored here because Save writes back to the same file. The workbook is
			// read from an in-memory copy, so the file is not held open while editing.
			this.excel.Open(
				new MemoryStream(Files.ReadStream(this.path = path)));
			// Replace and Save only ever touch the sheet that was active when the file was loaded.
			this.sheet = this.excel.Worksheets[this.excel.Worksheets.ActiveSheetIndex];
		}

		public Aspose.Excel.Worksheets Worksheets
		{
			get { return this.excel.Worksheets; }
		}

		/// <summary>
		/// Replace a value with another value.
		/// </summary>
		/// <param name="oldValue">Old value.</param>
		/// <param name="newValue">New value.</param>
		public void Replace(
			string oldValue, string newValue)
		{
			string value;
			Aspose.Excel.Cell cell;
			int last_row = this.sheet.Cells.MaxRow;
			if(last_row==65535) last_row = 100; //Limit to 100 rows when the sheet reports the maximum row
			// Scans rows 0..last_row inclusive and columns 0..254. Every case-sensitive occurrence
			// of oldValue in a cell's text is replaced.
			for(int row_num=0;row_num<=last_row;row_num++)
				for(int col_num=0;col_num<255;col_num++)
				{
					cell = this.sheet.Cells[row_num,col_num];
					value = Parser.ToString(cell.StringValue);
					if(value.IndexOf(oldValue)!=-1)
						cell.PutValue(value.Replace(oldValue,newValue));
				}
		}

		/// <summary>
		/// Save the workbook.
		/// </summary>
		public void Save()
		{
			this.sheet.Cells[0,0].PutValue(
				Parser.ToString(this.sheet.Cells[0,0].StringValue));
			
			//Calculate Formulas
			try { this.excel.CalculateFormula(); } catch {}

			//Save final file
			this.excel.Save(this.path);
		}
	}
}
