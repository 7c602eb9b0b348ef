/*
 * Keeps the allowed-tenant list for the whole process. The first read of TenancyList loads it
 * through a short-lived DAO, and every later read returns that same list object.
 */
using System.Collections.Generic;

namespace Midalin.WRS.DAO
{
    public class DBCache
    {
        private static readonly DBCache _instance = new DBCache();
        private List<string> _tenancyList;

        private DBCache()
        {
        }

        public static DBCache Instance { get { return _instance; } }

        public List<string> TenancyList 
        {
            get 
            {
                // The lock makes concurrent first reads load the list only once. If loading
                // throws, the field stays null and the next read tries again.
                lock (this)
                {
                    if (_tenancyList == null)
                    {
                        using (GeneralDAO dao = GeneralDAO.GetInstance())
                        {

                            _tenancyList = dao.GetAllowedTenancies();
                            dao.CloseConnection();
                        }
                    }
                }
                return _tenancyList;
            }
        }

    }
}
