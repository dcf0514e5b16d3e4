using System;
using System.Windows;
using System.Security;
using SimpleJSON;

namespace AimoFX
{
	public static class MatrixEx {
		/// <summary>
		/// Convert a 3x3 JSON array to a matrix
		/// </summary>
		/// <param name="jsonArray"></param>
		/// <returns></returns>
		public static int[,] ToMatrix(this JSONArray jsonArray)
        {
			// Only the first three rows and first three columns are read; any further entries are
			// ignored.
			int[,] matrixData = new int[3,3];
			for (int i = 0; i < 3; i++) {
				JSONArray row = jsonArray [i].AsArray;
				for (int j = 0; j < 3; j++) {
					matrixData [i, j] = row [j].AsInt;
				}
			}
			return matrixData;
		}
	}
}
