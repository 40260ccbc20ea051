/*
 * Passes a MySQL server and an optional database name straight through to the CNPK_BaseDesc
 * constructor.
 */
using System;
using System.Windows.Forms;

namespace ArCalcCost {

  public class CNpkDescriptor: CNPK_BaseDesc {

    public CNpkDescriptor( CALROREX.Database.MySQL.CMyServer Server, String DatabaseName ): base( Server, DatabaseName ) {
    }

    /// <summary>
    /// Chains to the constructor above with a null database name.
    /// </summary>
    public CNpkDescriptor( CALROREX.Database.MySQL.CMyServer Server ): this(Server, null) {
    }

  }

}
