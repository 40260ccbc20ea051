using System;
using CALROREX.Database.MySQL;

namespace ArCalcCost {

  /// <summary>
  /// NPK-Datenbank: Struktur aus npk_SQL.rdd (Zielversion 1), INI-Tabelle npk_ini,
  /// INF-Tabelle npk_inf.
  /// </summary>
  public class CNPK_BaseDesc: CMySQLDatabase {

    public CNPK_BaseDesc( CMyServer Server, String DatabaseName )
      : base( Server, DatabaseName, eDatabaseTypes.NPK_DATABASE, 1, "npk_ini", "npk_inf", "npk" ) {
    }

  }

}
