using System;
using System.Linq;
using System.Runtime.InteropServices;

using LorviVio.ContentLoader;

namespace BelriVex
{
    /// <summary>
    /// Provides functionality to perform basic matrix math on the results of calculations from two given Xl modules.
    /// </summary>
    public class MatrixMath
    {
        #region double functions
        /// <summary>
        /// Computes Multiply then Sum for matrix1 and operand
        /// </summary>
        /// <param name="matrix1">The matrix to be multiplied</param>
        /// <param name="operand">The matrix, cell or number to multiply by</param>
        /// <returns>Multiply then Sum for matrix1 and operand</returns>
        public static double MultiplyThenSum(Cell[,] matrix1, object operand)
        {
            // An operand that is not a cell range, double or Cell leaves an empty matrix, so the
            // sum is 0.
            double result = 0;

            double[,] mat = new double[0, 0];
            if (operand is Cell[,])
                mat = Multiply(matrix1, operand as Cell[,]);
            else if (operand is double)
                mat = Multiply(matrix1, System.Convert.ToDouble(operand));
            else if (operand is Cell)
                mat = Multiply(matrix1, System.Convert.ToDouble((operand as Cell).RawData));

            for (int i = 0; i < mat.GetLength(0); i++)
            {
                for (int j = 0; j < mat.GetLength(1); j++)
                {
                    result += mat[i, j];
                }
            }

            return result;
        }
        /// <summary>
        /// Computes Multiply then Max for matrix1 and operand
        /// </summary>
        /// <param name="matrix1">The matrix to be multiplied</param>
        /// <param name="operand">The matrix, cell or number to multiply by</param>
        /// <returns>Multiply then Max for matrix1 and operand</returns>
        public static double MultiplyThenMax(Cell[,] matrix1, object operand)
        {
            double result;

            double[,] mat = new double[0, 0];
            if (operand is Cell[,])
                mat = Multiply(matrix1, operand as Cell[,]);
            else if (operand is double)
                mat = Multiply(matrix1, System.Convert.ToDouble(operand));
            else if (operand is Cell)
                mat = Multiply(matrix1, System.Convert.ToDouble((operand as Cell).RawData));

            // With an unsupported operand the matrix is empty and this index throws.
            result = mat[0, 0];

            for (int i = 0; i < mat.GetLength(0); i++)
            {
                for (int j = 0; j < mat.GetLength(1); j++)
                {
                    result = Math.Max(mat[i, j], result);
                }
            }

            return result;
        }

        /// <summary>
        /// Computes Multiply then Min for matrix1 and operand
        /// </summary>
        /// <param name="matrix1">The matrix to be multiplied</param>
        /// <param name="operand">The matrix, cell or number to multiply by</param>
        /// <returns>Multiply then Min for matrix1 and operand</returns>
        public static double MultiplyThenMin(Cell[,] matrix1, object operand)
        {
            double result;

            double[,] mat = new double[0, 0];
            if (operand is Cell[,])
                mat = Multiply(matrix1, operand as Cell[,]);
            else if (operand is double)
                mat = Multiply(matrix1, System.Convert.ToDouble(operand));
            else if (operand is Cell)
                mat = Multiply(matrix1, System.Convert.ToDouble((operand as Cell).RawData));


            result = mat[0, 0];

            for (int i = 0; i < mat.GetLength(0); i++)
            {
                for (int j = 0; j < mat.GetLength(1); j++)
                {
                    result = Math.Min(mat[i, j], result);
                }
            }

            return result;
        }

        /// <summary>
        /// Computes Multiply then Sum for matrix1 and operand
        /// </summary>
        /// <param name="matrix1">The matrix to be multiplied</param>
        /// <param name="operand">The matrix, cell or number to multiply by</param>
        /// <returns>Multiply then Sum for matrix1 and operand</returns>
        public static double MultiplyThenSum(Cell[] matrix1, object operand)
        {
            double result = 0;

            double[] mat = new double[0];
            if (operand is Cell[])
                mat = Multiply(matrix1, operand as Cell[]);
            else if (operand is double)
                mat = Multiply(matrix1, System.Convert.ToDouble(operand));
            else if (operand is Cell)
                mat = Multiply(matrix1, System.Convert.ToDouble((operand as Cell).RawData));


            for (int i = 0; i < mat.Length; i++)
            {
                result += mat[i];
            }

            return result;
        }
        /// <summary>
        /// Computes Multiply then Max for matrix1 and operand
        /// </summary>
        /// <param name="matrix1">The matrix to be multiplied</param>
        /// <param name="operand">The matrix, cell or number to multiply by</param>
        /// <returns>Multiply then Max for matrix1 and operand</returns>
        public static double MultiplyThenMax(Cell[] matrix1, object operand)
        {
            double[] mat = new double[0];
            if (operand is Cell[])
                mat = Multiply(matrix1, operand as Cell[]);
            else if (operand is double)
                mat = Multiply(matrix1, System.Convert.ToDouble(operand));
            else if (operand is Cell)
                mat = Multiply(matrix1, System.Convert.ToDouble((operand as Cell).RawData));

            // Seeding with the first element keeps the maximum correct when every product is
            // negative.
            double result = mat[0];

            for (int i = 0; i < mat.Length; i++)
            {
                result = Math.Max(mat[i], result);
            }

            return result;
        }

        /// <summary>
        /// Computes Multiply then Min for matrix1 and operand
        /// </summary>
        /// <param name="matrix1">The matrix to be multiplied</param>
        /// <param name="operand">The matrix, cell or number to multiply by</param>
        /// <returns>Multiply then Min for matrix1 and operand</returns>
        public static double MultiplyThenMin(Cell[] matrix1, object operand)
        {
            double[] mat = new double[0];
            if (operand is Cell[])
                mat = Multiply(matrix1, operand as Cell[]);
            else if (operand is double)
                mat = Multiply(matrix1, System.Convert.ToDouble(operand));
            else if (operand is Cell)
                mat = Multiply(matrix1, System.Convert.ToDouble((operand as Cell).RawData));

            // With an unsupported operand or an empty range the array is empty and this index
            // throws.
            double result = mat[0];

            for (int i = 0; i < mat.Length; i++)
            {
                result = Math.Min(mat[i], result);
            }

            return result;
        }
        #endregion
        #region Multiply 2x2 function
        /// <summary>Computes matrix1.Multiplied by(matrix2)</summary>
        /// <param name="matrix1">The matrix to be multiplied</param>
        /// <param name="matrix2">The matrix to be multiplied by</param>
        /// <returns>matrix1.Multiplied by(matrix2)</returns>
        [ComVisible(false)]
        static double[,] Multiply(Cell[,] matrix1, Cell[,] matrix2)
        {
            int matrix1X = matrix1.GetLength(0), matrix1Y = matrix1.GetLength(1), matrix2X = matrix2.GetLength(0), matrix2Y = matrix2.GetLength(1);
            // A single cell on either side is treated as a scalar, so a 1×1 range multiplies any
            // shape.
            bool matrix1IsOneCell = (matrix1X == 1) && (matrix1Y == 1), matrix2IsOneCell = (matrix2X == 1 && matrix2Y == 1);
            double[,] matrixResult = null;
            if (matrix1IsOneCell)
            {
                double operand = System.Convert.ToDouble(matrix1[0, 0].RawData);
                matrixResult = Multiply(matrix2, operand);
            }
            else if (matrix2IsOneCell)
            {
                double operand = System.Convert.ToDouble(matrix2[0, 0].RawData);
                matrixResult = Multiply(matrix1, operand);
            }
            else if (matrix1X == matrix2X && matrix1Y == matrix2Y)
            {
                // Ranges of the same shape are multiplied element by element, not by matrix
                // product.
                matrixResult = new double[matrix1X, matrix1Y];
                for (int x = 0; x < matrix1X; x++)
                {
                    for (int y = 0; y < matrix1Y; y++)
                    {
                        Cell cell1 = matrix1[x, y];
                        Cell cell2 = matrix2[x, y];
                        try
                        {
                            matrixResult[x, y] = System.Convert.ToDouble(cell1.RawData) * System.Convert.ToDouble(cell2.RawData);
                        }
                        catch (Exception e)
                        {
                            throw new Exception("Error multiplying matrix elements " + cell1.Worksheet + ".(" + cell1.X + "," + cell1.Y + ") = " 
                                + cell1.RawData + " by " + cell2.Worksheet + ".(" + cell2.X + "," + cell2.Y + ") = " + cell2.RawData + ": " + e.Message);
                        }
                    }
                }
            }
            else
            {

                // Different shapes that are not single cells are rejected with the corners of both
                // ranges in the message.
                throw new Exception("Input matrices (" + matrix1[0, 0].Id + " to " + matrix1[matrix1X - 1, matrix1Y - 1].Id + " and "
                    + matrix2[0, 0].Id + " to " + matrix2[matrix2X - 1, matrix2Y - 1].Id + ") are of a different size");
            }


            return matrixResult;
        }
        #endregion
        #region Multiply 1x1 function
        /// <summary>Computes matrix1.Multiplied by(matrix2)</summary>
        /// <param name="matrix1">The matrix to be multiplied</param>
        /// <param name="matrix2">The matrix to be multiplied by</param>
        /// <returns>matrix1.Multiplied by(matrix2)</returns>
        [ComVisible(false)]
        static double[] Multiply(Cell[] matrix1, Cell[] matrix2)
        {
            double[] matrixResult = null;
            // A one-element array is treated as a scalar before sizes are compared.
            if (matrix1.Length == 1)
            {
                double operand = System.Convert.ToDouble(matrix1[0].RawData);
                matrixResult = Multiply(matrix2, operand);
            }
            else if (matrix2.Length == 1)
            {
                double operand = System.Convert.ToDouble(matrix2[0].RawData);
                matrixResult = Multiply(matrix1, operand);
            }
            else if (matrix1.Length == matrix2.Length)
            {
                matrixResult = new double[matrix1.Length];
                for (int i = 0; i < matrix1.Length; i++)
                {
                    Cell cell1 = matrix1[i];
                    Cell cell2 = matrix2[i];
                    try
                    {
                        matrixResult[i] = Convert.ToDouble(cell1.RawData) * Convert.ToDouble(cell2.RawData);
                    }
                    catch (Exception e)
                    {
                        throw new Exception("Error multiplying matrix elements " + cell1.Worksheet + ".(" + cell1.X + "," + cell1.Y + ") = " 
                            + cell1.RawData + " by " + cell2.Worksheet + ".(" + cell2.X + "," + cell2.Y + ") = "
                            + cell2.RawData + ": " + e.Message);
                    }

                }
            }
            else
            {
                string diagMsg = "";
                // An empty second array is reported on its own, since matrix2[0] cannot be read
                // for the size message.
                if (matrix2.Length == 0)
                    diagMsg = "Second input matrix is of 0 length.";
                else if (matrix1.Length == 0)
                    diagMsg = "First input matrix is of 0 length.";
                else
                    diagMsg = "Input matrices (" + matrix1[0].Id + " to " + matrix1[matrix1.Length - 1].Id + " and " + matrix2[0].Id + " to " + matrix2[matrix2.Length - 1].Id + ") are of a different size";
                throw new Exception(diagMsg);
            }

            return matrixResult;
        }
        #endregion
        #region Multiply 2x2 by double function
        /// <summary>Computes matrix.Multiplied by(operand)</summary>
        /// <param name="matrix">The Cell matrix to be multiplied</param>
        /// <param name="operand">The number to multiply by</param>
        /// <returns>matrix.Multiplied by(operand)</returns>
        [ComVisible(false)]
        static double[,] Multiply(Cell[,]  matrix, double operand)
        {
            // The result has the input's shape; an empty range gives an empty result without
            // error.
            double[,] matrixResult = new double[matrix.GetLength(0), matrix.GetLength(1)];

            for (int x = 0; x < matrix.GetLength(0); x++)
            {
                for (int y = 0; y < matrix.GetLength(1); y++)
                {
                    Cell cell = matrix[x, y];
                    try
                    {
                        matrixResult[x, y] = Convert.ToDouble(cell.RawData) * operand;
                    }
                    catch (Exception e)
                    {
                        throw new Exception("Error multiplying matrix element " + cell.Worksheet + ".(" + cell.X + "," + cell.Y + ") = " + cell.RawData + ": " + e.Message);
                    }
                }
            }

            return matrixResult;
        }
        #endregion
        #region Multiply 1x1 by double function
        /// <summary>Computes matrix.Multiplied by(operand)</summary>
        /// <param name="matrix">The Cell matrix to be multiplied</param>
        /// <param name="operand">The number to multiply by</param>
        /// <returns>matrix.Multiplied by(operand)</returns>
        [ComVisible(false)]
        static double[] Multiply(Cell[] matrix, double operand)
        {
            double[] matrixResult = new double[matrix.Length];

            for (int i = 0; i < matrix.Length; i++)
            {
                Cell cell = matrix[i];
                try
                {
                    matrixResult[i] = Convert.ToDouble(matrix[i].RawData) * operand;
                }
                catch (Exception e)
                {
                    throw new Exception("Error multiplying matrix element " + cell.Worksheet + ".(" + cell.X + "," + cell.Y + ") = " + cell.RawData + ": " + e.Message);
                }
            }

            return matrixResult;
        }
        #endregion
    }
}
