/*
 * Loads three lookup sets from the database through stored procedures and answers queries against
 * them: product mapping rows, product table names, and a map from table name to column names. The
 * caches live in static properties guarded by one static lock, so every instance reads and
 * refreshes the same data while each keeps its own connection string. Construction with a
 * non-empty connection string fills any cache that is missing or empty, and ResetCache reloads all
 * of them. After loading, the table-name and column caches are pruned to the products last passed
 * to EnsureAllValidProductTables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using System.Net.Sockets;
using Obvilix.Console.Common;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// Caching class - should be a singlton
    /// </summary>
    public class ODBCacheProvider
    {
        #region variables

        /// <summary>
        /// Used for every reload this instance does; when it is null or empty the constructor skips
        /// loading and the static caches stay as they are.
        /// </summary>
        private readonly string m_ConnectionString;
        #endregion
        #region public proporties

        public static string CacheName
        {
            get { return "ODBCacheProvider"; }
        }
        #endregion
        #region DB cache
       
        /// <summary>
        /// Static and shared by all instances; it is filled from GetODBCache and replaced as a
        /// whole on reload. The queries below read ProductGuid, ProductAlias, LogEventsColumnName
        /// and ProductId from it.
        /// </summary>
        private static DataTable DBCache { get; set; }
        #endregion

        #region constructor
        public ODBCacheProvider(string connString)
        {
            // The products list outlives any one instance; only the first construction creates it,
            // so a later instance keeps the list set by EnsureAllValidProductTables.
            if (ProductsLoaded == null)
            {
                ProductsLoaded = new List<string>();
            }
            
            m_ConnectionString = connString;
            if (!string.IsNullOrEmpty(m_ConnectionString))
            {
                InitializeCache(false);
            }
        }

        #endregion


        #region private methods
        /// <summary>
        /// Runs under cacheLock so concurrent constructions or resets do not load in parallel. Each
        /// cache is loaded only when reset is true or the cache is missing or empty, and the order
        /// matters: pruning at the end needs both the table-name and column caches present.
        /// </summary>
        private void InitializeCache(bool reset)
        {
            lock (cacheLock)
            {
                if (reset || DBCache == null || DBCache.Rows.Count == 0)
                {
                    Initialize_ODBCache();
                }
                if( ProductTableNamesCache == null || ProductTableNamesCache.Rows.Count == 0 || reset)
                {
                    Initialize_ProductTableNamesCache();
                }
                if( AllProductTableColumnsCache == null || AllProductTableColumnsCache.Keys.Count == 0 || reset )
                {
                    Initialize_AllProductTableColumnsCache();
                }
                if(!EnsuredValidProductTables || reset)
                {
                    // On the first run ProductsLoaded is still empty, so pruning returns early
                    // without setting EnsuredValidProductTables and is tried again on every later
                    // InitializeCache.
                    EnsureAllValidProductTables(ProductsLoaded);
                }
            }
            
        }
       
        /// <summary>
        /// Fills a fresh table and only then assigns it, so readers holding cacheLock never see a
        /// half-filled cache. Only InvalidOperationException is wrapped in DataStoreException;
        /// other exceptions from the fill pass through unchanged, and the command and connection
        /// are disposed either way.
        /// </summary>
        private void Initialize_ODBCache()
        {
            DataTable tempCache = new DataTable(CacheName);
            SqlCommand cmd = null;
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(m_ConnectionString);
                cmd = new SqlCommand("GetODBCache", connection);
                cmd.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter dataAdapter = new SqlDataAdapter(cmd);
                dataAdapter.Fill(tempCache);
                // cacheLock is a Monitor lock, which the same thread may re-enter, so taking it
                // here while InitializeCache already holds it does not block.
                lock(cacheLock)
                {
                    DBCache = tempCache;
                }
            }
            catch (InvalidOperationException exception)
            {
                throw new DataStoreException("Cannot create ODB Cache. ", exception) { ORIGINALDESCRIPTION = exception.Message };
            }
            finally
            {
                if (cmd != null)
                {
                    cmd.Dispose();
                }

               

                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }
        #endregion

        #region public methods
        
        /// <summary>
        /// Reloads all three caches and reapplies pruning with the last stored product list.
        /// </summary>
        public void ResetCache()
        {
            InitializeCache(true);
        }

        /// <summary>
        /// Matches ProductGuid case-insensitively against the guid in braced "B" format. Aliases
        /// are joined with commas, so two matching rows with aliases A and B give "A,B", and no
        /// match gives an empty string.
        /// </summary>
        public string GetMappedItems(Guid productGuid)
        {
            string[] mapped = null;
            string vals = string.Empty;
            lock (cacheLock)
            {
                //get the product logitem values from the DBCache where productguid is the input productGuid
                // return a list of all product Aliases where productguid = productGuid
                mapped = (from tmp in DBCache.AsEnumerable()
                            where string.Compare(tmp.Field<string>("ProductGuid"), productGuid.ToString("B"), StringComparison.OrdinalIgnoreCase) == 0
                            select tmp.Field<string>("ProductAlias")).ToArray();
            }
            vals = string.Join(",", mapped);
            return vals;
        }

        /// <summary>
        /// Uses the same guid match as GetMappedItems but returns a new dictionary from
        /// LogEventsColumnName to ProductAlias. ToDictionary throws ArgumentException if two
        /// matching rows share a column name or that name is null.
        /// </summary>
        public Dictionary<string, string> GetOriginalAndMappedItems(Guid productGuid)
        {
            lock (cacheLock)
            {
                //get the product logitem values and aliases from the DBCache where productguid is the input productGuid
                // return a list of all product Aliases where productguid = productGuid
                return (from tmp in DBCache.AsEnumerable()
                        where string.Compare(tmp.Field<string>("ProductGuid"), productGuid.ToString("B"), StringComparison.OrdinalIgnoreCase) == 0
                        select new
                        {
                            k = tmp.Field<string>("LogEventsColumnName"),
                            v = tmp.Field<string>("ProductAlias")
                        }
                       ).AsEnumerable().ToDictionary(k => k.k, v => v.v);

            }
        }

        /// <summary>
        /// Returns a ProductId (int) from the cached ODB by looking up the guid that is passed in. Only returns the first match so end result is a scalar int.
        /// </summary>
        /// <param name="productGuid">The guid need to be able to match the ProductGuid</param>
        /// <returns></returns>
        public int GetProductId(Guid productGuid)
        {
            int returnValue;
            lock (cacheLock)
            {
                // FirstOrDefault yields 0 when no row matches, which is why 0 is treated as not
                // found.
                returnValue = (from tmp in DBCache.AsEnumerable()
                                     where string.Compare(tmp.Field<string>("ProductGuid"), productGuid.ToString("B"), StringComparison.OrdinalIgnoreCase) == 0
                                     select tmp.Field<int>("ProductId")
                                          ).FirstOrDefault();
            if (returnValue == 0)
            {
                // Forces a full reload of every cache from the database, then searches once more;
                // if the guid is still absent, 0 is returned. A row whose ProductId really is 0
                // also triggers this reload.
                ResetCache();
                //not found, reload the cache and search again
                returnValue = (from tmp in DBCache.AsEnumerable()
                                     where string.Compare(tmp.Field<string>("ProductGuid"), productGuid.ToString("B"), StringComparison.OrdinalIgnoreCase) == 0
                                     select tmp.Field<int>("ProductId")
                                          ).FirstOrDefault();         
            }
            }
            return returnValue;
        }

       
        #endregion

        #region Product Table Names cache
        //this cache will have all the validated Product Table names.

        static private object cacheLock = new object();
        /// <summary>
        /// Rows hold ProductId and ProductTableName; EnsureAllValidProductTables prunes them in
        /// place.
        /// </summary>
        static private DataTable ProductTableNamesCache { get; set; }
        /// <summary>
        /// Keyed by product table name; each value is that table's column names as one string from
        /// the database.
        /// </summary>
        static private Dictionary<string, string> AllProductTableColumnsCache { get; set; }
        /// <summary>
        /// Copy of the last non-empty product list given to EnsureAllValidProductTables, reused on
        /// reset.
        /// </summary>
        static private List<string> ProductsLoaded { get; set; }
        /// <summary>
        /// Set only after a pruning pass completes; while it is false, InitializeCache retries the
        /// pruning.
        /// </summary>
        static private bool EnsuredValidProductTables { get; set; }
        
        /// <summary>
        /// Same load-then-swap pattern as Initialize_ODBCache, using the GetProductTableNamesCache
        /// procedure.
        /// </summary>
        private void Initialize_ProductTableNamesCache()
        {
            DataTable tempCache = new DataTable("ProductTableNamesCache");
            SqlCommand cmd = null;
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(m_ConnectionString);
                cmd = new SqlCommand("GetProductTableNamesCache", connection);
                cmd.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter dataAdapter = new SqlDataAdapter(cmd);
                dataAdapter.Fill(tempCache);
                lock(cacheLock)
                {
                    ProductTableNamesCache = tempCache;
                }

            }
            catch (InvalidOperationException exception)
            {
                throw new DataStoreException("Cannot create ProductTableNamesCache Cache. ", exception) { ORIGINALDESCRIPTION = exception.Message };
            }
            finally
            {
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }
        /// <summary>
        /// The whole body runs under cacheLock. A null or empty list returns at once and leaves the
        /// flag and caches untouched, and any exception is swallowed, leaving
        /// EnsuredValidProductTables false so the pass is retried.
        /// </summary>
        public void EnsureAllValidProductTables(List<string> loadedProducts)
        {
            lock (cacheLock)
            try
            {
                //if there are no products then do not continue because everything will get deleted
                if (loadedProducts == null || loadedProducts.Count == 0)
                    return;

                ProductsLoaded = new List<string>(loadedProducts);

                // Apostrophes are doubled for the DataTable filter expression, so ["a", "b'c"]
                // becomes 'a', 'b''c' in the NOT IN list.
                string quotedProductIds = string.Join("', '", loadedProducts.Select(p => p == null ? p : p.Replace("'", "''")).ToArray());
                quotedProductIds = "'" + quotedProductIds + "'";

                DataRow[] rows = ProductTableNamesCache.Select(string.Format("ProductId NOT IN ({0})", quotedProductIds));
                if (rows != null && rows.Any())
                {
                    foreach (DataRow row in rows)
                    {
                        try
                        {
                            string tableName = (row["ProductTableName"] as string);
                            // Drops the table's column entry along with its name row; a failure on
                            // one row is ignored and the loop moves on.
                            AllProductTableColumnsCache.Remove(tableName);
                            row.Delete();
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // Commits the deletions so the removed rows no longer appear when later
                    // lookups enumerate the cache.
                    ProductTableNamesCache.AcceptChanges();
                }
                EnsuredValidProductTables = true;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Is used to determine whether a product -e.g. antivirus is in the cache. returns true/false
        /// </summary>
        /// <param name="productId">the id of the product</param>
        /// <returns></returns>
        public bool DoesProductExistsInCache(string productId)
        {
            // The ProductId column text is compared case-insensitively with product.ToString().
            // SingleOrDefault throws InvalidOperationException if more than one row matches, while
            // no match or an empty table name gives false.
            ProductId product = new ProductId(productId);
            string tableName = null;
            //lock for modifying table
            lock (cacheLock)
            {
                tableName = (from tmp in ProductTableNamesCache.AsEnumerable()
                             where string.Compare(tmp.Field<string>("ProductId"), product.ToString(), StringComparison.OrdinalIgnoreCase) == 0
                             select tmp.Field<string>("ProductTableName")).SingleOrDefault();
            }

            if (string.IsNullOrEmpty(tableName))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Same lookup as DoesProductExistsInCache, but a missing or empty table name raises
        /// DataStoreException instead of returning a value.
        /// </summary>
        public string GetTableName(ProductId product)
        {
            string tableName = null;

            //lock for modifying table
            lock (cacheLock)
            {
                tableName = (from tmp in ProductTableNamesCache.AsEnumerable()
                             where string.Compare(tmp.Field<string>("ProductId"), product.ToString(), StringComparison.OrdinalIgnoreCase) == 0
                             select tmp.Field<string>("ProductTableName")).SingleOrDefault();
            }

            if (string.IsNullOrEmpty(tableName))
            {
                throw new DataStoreException(string.Format("The product {0} does not exist in the ProductTableNamesCache. ", product.ToString())) { ORIGINALDESCRIPTION = string.Format("The product {0} does not exist in the ProductTableNamesCache. ", product.ToString()) };
            }
            return tableName;
        }



        public List<string> GetAllProductTableNames()
        {
            List<string> tableNames = new List<string>();
            lock (cacheLock)
            {
                // A new list is built, so callers may change it without touching the cache.
                tableNames = (from tmp in ProductTableNamesCache.AsEnumerable() select tmp.Field<string>("ProductTableName")).ToList();
            }
            return tableNames;
        }

        public Dictionary<string, string> GetAllProductTableColumns()
        {
            Dictionary<string, string> columnNames;
            lock (cacheLock)
            {
                // Copied under the lock so the caller gets a snapshot that later reloads or
                // pruning do not change.
                columnNames = new Dictionary<string, string>(AllProductTableColumnsCache);
            }
            return columnNames;
        }

        
        public string GetColumnNames(ProductId product)
        {
            string columnNames = string.Empty;
            // GetTableName throws DataStoreException for an unknown product, so that case never
            // reaches the lookup below.
            string tableName = GetTableName(product);
            if (!string.IsNullOrEmpty(tableName))
            {
                lock (cacheLock)
                {

                    // TryGetValue sets columnNames to null on a miss, so a table with no column
                    // entry returns null rather than an empty string.
                    AllProductTableColumnsCache.TryGetValue(tableName, out columnNames);
                }
            }
            return columnNames;
        }
        
        /// <summary>
        /// Reads TableNames/ColumnNames pairs from GetAllProductTableColumnsCache into a new
        /// dictionary and swaps it in under the lock. A duplicate or null table name makes
        /// ToDictionary throw ArgumentException, which is not wrapped the way
        /// InvalidOperationException is.
        /// </summary>
        private void Initialize_AllProductTableColumnsCache()
        {
            Dictionary<string, string> tempCache = null;
            DataTable returnTable = new DataTable("AllProductTableColumnsCache");
            SqlCommand cmd = null;
            SqlConnection connection = null;
            try
            {
                connection = new SqlConnection(m_ConnectionString);
                cmd = new SqlCommand("GetAllProductTableColumnsCache", connection);
                cmd.CommandType = CommandType.StoredProcedure;
                SqlDataAdapter dataAdapter = new SqlDataAdapter(cmd);
                dataAdapter.Fill(returnTable);
                tempCache = (from tmp in returnTable.AsEnumerable()
                             select new { 
                                 k = tmp.Field<string>("TableNames"),
                                 v = tmp.Field<string>("ColumnNames")
                             }
                            ).AsEnumerable().ToDictionary(k => k.k, v => v.v);
                lock(cacheLock)
                {
                    AllProductTableColumnsCache = tempCache;
                }

            }
            catch (InvalidOperationException exception)
            {
                throw new DataStoreException("Cannot create ProductTableNamesCache Cache. ", exception) { ORIGINALDESCRIPTION = exception.Message };
            }
            finally
            {
                if (cmd != null)
                {
                    cmd.Dispose();
                }
                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }
        #endregion

    }
}
