/*
 * Reads and writes pricer file rows and endpoint records in SQL Server, using stored procedures
 * and one text query. Each public method opens its own SqlConnection from the connection string
 * captured when the DataManager is built. It runs one command and closes the connection before
 * returning, so no connection outlives a call and the methods can be called in any order. Reads
 * map result columns onto Tables objects by name. Writes send Tables properties or plain arguments
 * as typed parameters. Lookups that find no row return 0 or false, and database errors pass
 * through to the caller uncaught.
 */
using EvlaTor.Properties;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;


namespace EvlaTor
{
    public class DataManager
    {
        Properties.Settings sd = new Properties.Settings();
        /// <summary>
        /// Copied from InitSettings once per instance, when the object is built, so a later change
        /// to InitSettings.ConnString only reaches DataManager objects created afterwards.
        /// </summary>
        string connString = InitSettings.ConnString;

        #region SelectPricerFile

        /// <summary>
        /// Returns a new list on each call, holding only the rows this call read.
        /// </summary>
        public List<Tables> SelectPricerFile(string MerchantId)
        {
            List<Tables> tables = new List<Tables>();
            using (SqlConnection conn = new SqlConnection(connString))
            {
                SqlCommand comm = conn.CreateCommand();
                conn.Open();
                comm.CommandText = "SelectAllPricerFile";
                comm.Parameters.Add("@MerchantId", SqlDbType.NVarChar, 100).Value = MerchantId;
                comm.CommandType = CommandType.StoredProcedure;
                // Columns are read by name, so a result that lacks any of these columns throws
                // IndexOutOfRangeException on the first row.
                SqlDataReader reader = comm.ExecuteReader();
                Int64 tryId64 = 0;
                int quantity = 0;
                decimal decValue = 0.0m;
                decimal minPrice = 100.0m;
                decimal maxPrice = 200.0m;
                decimal shippingWeight = 0.0m;
                while (reader.Read())
                {
                    Tables table = new Tables();

                    // Every numeric and date column goes through ToString and then TryParse, so a
                    // SQL NULL (DBNull, whose text is empty) or unparsable text leaves the
                    // property at its default instead of throwing. For example, a NULL MinPrice
                    // gives MinPrice 0, while a stored 12.50 gives 12.50.
                    if (Int64.TryParse(reader["Id"].ToString(), out tryId64))
                    {
                        table.Id = tryId64;
                    }

                    // String columns use ToString directly, so a NULL value comes back as an empty
                    // string, never as null.
                    table.MerchantId = reader["MerchantId"].ToString();
                    table.SKU = reader["SKU"].ToString();
                    table.ASIN = reader["ASIN"].ToString();
                    table.UPC = reader["UPC"].ToString();


                    // ToString and TryParse both use the current culture, so the decimal text
                    // written here is read back in the same format.
                    if (decimal.TryParse(reader["MinPrice"].ToString(), out minPrice))
                    {
                        table.MinPrice = minPrice;
                    }

                    if (decimal.TryParse(reader["MaxPrice"].ToString(), out maxPrice))
                    {
                        table.MaxPrice = maxPrice;
                    }

                    if (decimal.TryParse(reader["MapPrice"].ToString(), out decValue))
                    {
                        table.MapPrice = decValue;
                    }

                    if (int.TryParse(reader["Quantity"].ToString(), out quantity))
                    {
                        table.Quantity = quantity;
                    }


                    table.SellingVenue = reader["SellingVenue"].ToString();

                    if (decimal.TryParse(reader["ShippingWeight"].ToString(), out shippingWeight))
                    {
                        table.ShippingWeight = shippingWeight;
                    }


                    table.UnitofShippingWeight = reader["UnitofShippingWeight"].ToString();
                    table.Title = reader["Title"].ToString();

                    

                    DateTime tryDate;

                    // A NULL or unparsable ChangeDate leaves the default DateTime.MinValue on the
                    // row, and CreateDate below follows the same rule.
                    if (DateTime.TryParse(reader["ChangeDate"].ToString(), out tryDate))
                    {
                        table.ChangeDate = tryDate;
                    }

                    DateTime createDate;

                    if (DateTime.TryParse(reader["CreateDate"].ToString(), out createDate))
                    {
                        table.CreateDate = createDate;
                    }


                    // Rows are appended in the order the procedure returns them, and an empty
                    // result yields an empty list rather than null.
                    tables.Add(table);
                }
                conn.Close();
                conn.Dispose();
            }
            return tables;
        }

        #endregion SelectPricerFile

        #region SelectPricerFileCount


        /// <summary>
        /// Returns the first column of the first row as an Int64. When the procedure returns no
        /// rows, or the value does not parse, the result is 0, because TryParse also writes 0 to
        /// its output on failure.
        /// </summary>
        public Int64 SelectPricerFileCount(string MerchantId)
        {
            Int64 Id = 0;
            using (SqlConnection conn = new SqlConnection(connString))
            {
                SqlCommand comm = conn.CreateCommand();
                conn.Open();
                comm.CommandText = "SelectPricerFileCount";
                comm.CommandType = CommandType.StoredProcedure;
                comm.Parameters.Add("@MerchantId", SqlDbType.NVarChar, 100).Value = MerchantId;
                SqlDataReader reader = comm.ExecuteReader();
                if (reader.Read())
                {
                    Int64.TryParse(reader.GetValue(0).ToString(), out Id);
                }
                conn.Close();
                conn.Dispose();
            }
            return Id;
        }


        #endregion SelectPricerFileCount

        #region InsertPricerFile

        /// <summary>
        /// Sends nine values to the InsertPricerFile procedure and returns the first column of the
        /// first result row, or 0 when there is no row or the value does not parse. Unlike the
        /// Tables overload, this one sends no Price, ShippingWeight, UnitofShippingWeight or Title.
        /// </summary>
        public Int64 InsertPricerFile(string MerchantId, string SKU, string ASIN, string UPC, decimal MinPrice, decimal MaxPrice, decimal Map, int Quantity, string SellingVenue)
        {
            Int64 Id = 0;
            using (SqlConnection conn = new SqlConnection(connString))
            {
                SqlCommand comm = conn.CreateCommand();

                conn.Open();
                comm.CommandText = "InsertPricerFile";
                comm.CommandType = CommandType.StoredProcedure;
                // The size given with each NVarChar parameter caps how many characters are sent,
                // so a SKU longer than 60 characters reaches the server cut to 60.
                comm.Parameters.Add("@MerchantId", SqlDbType.NVarChar, 100).Value = MerchantId;
                comm.Parameters.Add("@SKU", SqlDbType.NVarChar, 60).Value = SKU;
                comm.Parameters.Add("@ASIN", SqlDbType.NVarChar, 80).Value = ASIN;
                comm.Parameters.Add("@UPC", SqlDbType.NVarChar, 60).Value = UPC;
                comm.Parameters.Add("@MinPrice", SqlDbType.Money, 8).Value = MinPrice;
                comm.Parameters.Add("@MaxPrice", SqlDbType.Money, 8).Value = MaxPrice;
                comm.Parameters.Add("@MapPrice", SqlDbType.Money, 8).Value = Map;
                comm.Parameters.Add("@Quantity", SqlDbType.Int, 4).Value = Quantity;
                comm.Parameters.Add("@SellingVenue", SqlDbType.NVarChar, 60).Value = SellingVenue;

                SqlDataReader reader = comm.ExecuteReader();
                if (reader.Read())
                {
                    Int64.TryParse(reader.GetValue(0).ToString(), out Id);
                }
                conn.Close();
                conn.Dispose();
            }
            return Id;
        }

        /// <summary>
        /// Sends the same procedure thirteen parameters taken from the Tables object, adding Price,
        /// ShippingWeight, UnitofShippingWeight and Title. Id and the two dates are not sent. The
        /// return value follows the same rule as the other overload.
        /// </summary>
        public Int64 InsertPricerFile(Tables table)
        {
            Int64 Id = 0;
            using (SqlConnection conn = new SqlConnection(connString))
            {
                SqlCommand comm = conn.CreateCommand();

                conn.Open();
                comm.CommandText = "InsertPricerFile";
                comm.CommandType = CommandType.StoredProcedure;
                // A null string property becomes a null parameter Value, which SqlClient treats as
                // a parameter not supplied rather than as SQL NULL.
                comm.Parameters.Add("@MerchantId", SqlDbType.NVarChar, 100).Value = table.MerchantId;
                comm.Parameters.Add("@SKU", SqlDbType.NVarChar, 60).Value = table.SKU;
                comm.Parameters.Add("@ASIN", SqlDbType.NVarChar, 80).Value = table.ASIN;
                comm.Parameters.Add("@UPC", SqlDbType.NVarChar, 60).Value = table.UPC;
                comm.Parameters.Add("@MinPrice", SqlDbType.Money, 8).Value = table.MinPrice;
                comm.Parameters.Add("@MaxPrice", SqlDbType.Money, 8).Value = table.MaxPrice;
                comm.Parameters.Add("@MapPrice", SqlDbType.Money, 8).Value = table.MapPrice;
                comm.Parameters.Add("@Price", SqlDbType.Money, 8).Value = table.Price;

                comm.Parameters.Add("@Quantity", SqlDbType.Int, 4).Value = table.Quantity;
                comm.Parameters.Add("@SellingVenue", SqlDbType.NVarChar, 60).Value = table.SellingVenue;
                comm.Parameters.Add("@ShippingWeight", SqlDbType.Money, 8).Value = table.ShippingWeight;
                comm.Parameters.Add("@UnitofShippingWeight", SqlDbType.NVarChar, 30).Value = table.UnitofShippingWeight;
                comm.Parameters.Add("@Title", SqlDbType.NVarChar, 455).Value = table.Title;

                SqlDataReader reader = comm.ExecuteReader();
                if (reader.Read())
                {
                    Int64.TryParse(reader.GetValue(0).ToString(), out Id);
                }
                conn.Close();
                conn.Dispose();
            }
            return Id;
        }

        public void UpdateByManyPricerFileEditor(Tables table)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                SqlCommand comm = conn.CreateCommand();

                conn.Open();
                comm.CommandText = "UpdateByManyPricerFileEditor";
                comm.CommandType = CommandType.StoredProcedure;
                comm.Parameters.Add("@Id", SqlDbType.BigInt, 8).Value = table.Id;
                comm.Parameters.Add("@MERCHANTID", SqlDbType.NVarChar, 60).Value = table.MerchantId;
                comm.Parameters.Add("@SKU", SqlDbType.NVarChar, 60).Value = table.SKU;
                comm.Parameters.Add("@ASIN", SqlDbType.NVarChar, 80).Value = table.ASIN;
                comm.Parameters.Add("@UPC", SqlDbType.NVarChar, 60).Value = table.UPC;
                comm.Parameters.Add("@MinPrice", SqlDbType.Money, 8).Value = table.MinPrice;
                comm.Parameters.Add("@MaxPrice", SqlDbType.Money, 8).Value = table.MaxPrice;
                comm.Parameters.Add("@MapPrice", SqlDbType.Money, 8).Value = table.MapPrice;
                comm.Parameters.Add("@Price", SqlDbType.Money, 8).Value = table.Price;

                comm.Parameters.Add("@Quantity", SqlDbType.Int, 4).Value = table.Quantity;

                // Here the weight is typed Float rather than Money, as it is in the insert and in
                // UpdateByManyPricerFile, so the decimal goes to the server as a double-precision
                // value.
                comm.Parameters.Add("@ShippingWeight", SqlDbType.Float, 8).Value = table.ShippingWeight;
                comm.Parameters.Add("@UnitofShippingWeight", SqlDbType.NVarChar, 30).Value = table.UnitofShippingWeight;
                comm.Parameters.Add("@SellingVenue", SqlDbType.NVarChar, 60).Value = table.SellingVenue;

                comm.Parameters.Add("@Title", SqlDbType.NVarChar, 455).Value = table.Title;

                // The affected-row count is discarded, so the caller cannot tell whether any row
                // matched the Id.
                comm.ExecuteNonQuery();
                conn.Close();
                conn.Dispose();
            }
        }


        public void UpdateMWSEndPoints(int id)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                SqlCommand comm = conn.CreateCommand();

                conn.Open();
                comm.CommandText = "UpdateMWSEndPoints";
                comm.CommandType = CommandType.StoredProcedure;
                comm.Parameters.Add("@ID", SqlDbType.Int).Value = id;

                comm.ExecuteNonQuery();
                conn.Close();
                conn.Dispose();


            }
        }

        /// <summary>
        /// Returns the Id of the first MWSEndPoints row whose active flag is 1, or 0 when no row is
        /// active. The query has no ORDER BY, so when several rows are active, which Id comes back
        /// is not fixed.
        /// </summary>
        public int SelectMWSEndPointsId()
        {
            int ID = 0;

            using (SqlConnection conn = new SqlConnection(connString))
            {
                SqlCommand comm = conn.CreateCommand();

                conn.Open();
                // The query text is constant and takes no input, so no parameters are added.
                string sql = "SELECT [Id] FROM[dbo].[MWSEndPoints] WHERE [active] = 1";
                comm.CommandText = sql;

                comm.CommandType = CommandType.Text;


                SqlDataReader reader = comm.ExecuteReader();
                if (reader.Read())
                {
                    int.TryParse(reader["Id"].ToString(), out ID);
                }

                conn.Close();
                conn.Dispose();

            }
            return ID;
        }
        #endregion InsertPricerFile

        #region DeletePricerFile


        /// <summary>
        /// Passes Id to DeletePricerFilebyId. An Id that matches nothing raises no error here,
        /// because the affected-row count is not checked.
        /// </summary>
        public void DeletePricerFilebyId(Int64 Id)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                SqlCommand comm = conn.CreateCommand();

                conn.Open();
                comm.CommandText = "DeletePricerFilebyId";
                comm.CommandType = CommandType.StoredProcedure;
                comm.Parameters.Add("@Id", SqlDbType.BigInt, 8).Value = Id;
                comm.ExecuteNonQuery();
                conn.Close();
                conn.Dispose();
            }


        }

        /// <summary>
        /// Declared without an access modifier, so it is private and only DataManager's own members
        /// can call it. It passes no parameters, so what it removes is decided entirely by the
        /// procedure.
        /// </summary>
        void DeletePricerFile()
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                SqlCommand comm = conn.CreateCommand();

                conn.Open();
                comm.CommandText = "DeletePricerFile";
                comm.CommandType = CommandType.StoredProcedure;
                comm.ExecuteNonQuery();
                conn.Close();
                conn.Dispose();
            }
        }

        #endregion DeletePricerFile

        #region UpdatePricerFile


        /// <summary>
        /// Sends the same thirteen values as the Tables insert overload but no Id, and reads no
        /// result. Which rows change depends on how the procedure matches these values.
        /// </summary>
        public void UpdateByManyPricerFile(Tables table)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                SqlCommand comm = conn.CreateCommand();

                conn.Open();
                comm.CommandText = "UpdateByManyPricerFile";
                comm.CommandType = CommandType.StoredProcedure;
                comm.Parameters.Add("@MerchantId", SqlDbType.NVarChar, 100).Value = table.MerchantId;

                comm.Parameters.Add("@SKU", SqlDbType.NVarChar, 60).Value = table.SKU;
                comm.Parameters.Add("@ASIN", SqlDbType.NVarChar, 80).Value = table.ASIN;
                comm.Parameters.Add("@UPC", SqlDbType.NVarChar, 60).Value = table.UPC;
                comm.Parameters.Add("@MinPrice", SqlDbType.Money, 8).Value = table.MinPrice;
                comm.Parameters.Add("@MaxPrice", SqlDbType.Money, 8).Value = table.MaxPrice;
                comm.Parameters.Add("@MapPrice", SqlDbType.Money, 8).Value = table.MapPrice;
                comm.Parameters.Add("@Price", SqlDbType.Money, 8).Value = table.Price;

                comm.Parameters.Add("@Quantity", SqlDbType.Int, 4).Value = table.Quantity;
                comm.Parameters.Add("@SellingVenue", SqlDbType.NVarChar, 60).Value = table.SellingVenue;
                comm.Parameters.Add("@ShippingWeight", SqlDbType.Money, 8).Value = table.ShippingWeight;
                comm.Parameters.Add("@UnitofShippingWeight", SqlDbType.NVarChar, 30).Value = table.UnitofShippingWeight;
                comm.Parameters.Add("@Title", SqlDbType.NVarChar, 455).Value = table.Title;
                comm.ExecuteNonQuery();
                conn.Close();
                conn.Dispose();
            }
        }

        /// <summary>
        /// Sends Price, TheirMinPrice, TheirMaxPrice and competitorCount together with Id and
        /// MerchantId in a single call, with no result read.
        /// </summary>
        public void UpdatePricerFileById(Int64 Id, string MerchantId, decimal Price, decimal TheirMinPrice, decimal TheirMaxPrice, int competitorCount)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                SqlCommand comm = conn.CreateCommand();

                conn.Open();
                comm.CommandText = "UpdatePricerFileById";
                comm.CommandType = CommandType.StoredProcedure;
                // No size is given for @ID, since BigInt and Int have fixed sizes that the type
                // alone determines.
                comm.Parameters.Add("@ID", SqlDbType.BigInt).Value = Id;
                comm.Parameters.Add("@MerchantId", SqlDbType.NVarChar, 100).Value = MerchantId;
                comm.Parameters.Add("@Price", SqlDbType.Money, 8).Value = Price;
                comm.Parameters.Add("@THEIRMINPRICE", SqlDbType.Money, 8).Value = TheirMinPrice;
                comm.Parameters.Add("@THEIRMAXPRICE", SqlDbType.Money, 8).Value = TheirMaxPrice;
                comm.Parameters.Add("@COMPETITORCOUNT", SqlDbType.Int).Value = competitorCount;
                comm.ExecuteNonQuery();
                conn.Close();
                conn.Dispose();
            }
        }



        /// <summary>
        /// Sends only the Id. UpdateActivePricerFileById below has the same single parameter but
        /// calls a separate procedure.
        /// </summary>
        public void UpdateInActivePricerFileById(Int64 Id)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                SqlCommand comm = conn.CreateCommand();

                conn.Open();
                comm.CommandText = "UpdateInActivePricerFileById";
                comm.CommandType = CommandType.StoredProcedure;
                comm.Parameters.Add("@ID", SqlDbType.BigInt).Value = Id;
                comm.ExecuteNonQuery();
                conn.Close();
                conn.Dispose();
            }
        }

        public void UpdateActivePricerFileById(Int64 Id)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                SqlCommand comm = conn.CreateCommand();

                conn.Open();
                comm.CommandText = "UpdateActivePricerFileById";
                comm.CommandType = CommandType.StoredProcedure;
                comm.Parameters.Add("@ID", SqlDbType.BigInt).Value = Id;
                comm.ExecuteNonQuery();
                conn.Close();
                conn.Dispose();
            }
        }



        #endregion UpdatePricerFile


        #region SelectPricerFileBySkuExist

        /// <summary>
        /// Returns true when SelectPricerFileBySku yields at least one row for this MerchantId and
        /// SKU. The row's contents are never read, so several matching rows still give just true,
        /// and an empty result gives false.
        /// </summary>
        public bool SelectPricerFileBySkuExist(string MerchantId, string SKU)
        {
            bool exist = false;

            using (SqlConnection conn = new SqlConnection(connString))
            {
                SqlCommand comm = conn.CreateCommand();
                conn.Open();
                comm.CommandText = "SelectPricerFileBySku";
                comm.CommandType = CommandType.StoredProcedure;
                comm.Parameters.Add("@MerchantId", SqlDbType.NVarChar, 100).Value = MerchantId;
                comm.Parameters.Add("@SKU", SqlDbType.NVarChar, 60).Value = SKU;

                if (comm.ExecuteReader().Read())
                {
                    exist = true;
                }
                conn.Close();
                conn.Dispose();
            }



            return exist;
        }

        #endregion SelectPricerFileBySkuExist
    }
}
