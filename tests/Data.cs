/*
 * Fills the in-memory store with general-ledger data for screen tests to read: account classes,
 * accounts and one report class. All of it is inserted into the caches of one plain graph and
 * written by a single Persist at the end.
 */
using PX.CS.IQFR;
using PX.Data;
using PX.Objects.GL;

/// <summary>Host data that the screens only read, entered through a plain graph.</summary>
static class Data
{
	public static void Accounts()
	{
		var g = new PXGraph();
		var classes = g.Caches[typeof(AccountClass)];
		classes.Insert(new AccountClass { AccountClassID = "CASH", Descr = "Cash", Type = "A" });
		classes.Insert(new AccountClass { AccountClassID = "PAYABLE", Descr = "Payables", Type = "L" });
		classes.Insert(new AccountClass { AccountClassID = "SALES", Descr = "Sales", Type = "I" });
		classes.Insert(new AccountClass { AccountClassID = "SERVICES", Descr = "Services", Type = "I" });
		classes.Insert(new AccountClass { AccountClassID = "COGS", Descr = "Cost of Goods", Type = "E" });
		classes.Insert(new AccountClass { AccountClassID = "WAGES", Descr = "Wages", Type = "E" });
		var accounts = g.Caches[typeof(Account)];
		int id = 100;
		// Account IDs follow list order from 100: 100 and 101 are active CASH accounts, 102 is an
		// inactive CASH account, 103 is SALES, 104 is an inactive SERVICES account, 105 is COGS
		// and 106 is WAGES.
		foreach (var (cls, active) in new[] { ("CASH", true), ("CASH", true), ("CASH", false), ("SALES", true), ("SERVICES", false), ("COGS", true), ("WAGES", true) })
			accounts.Insert(new Account { AccountID = id++, AccountClassID = cls, Active = active });
		var reportClasses = g.Caches[typeof(IQReportClass)];
		reportClasses.Insert(new IQReportClass { ReportClassCode = "PL", Description = "Profit & Loss", AllowIncome = true, AllowExpense = true });
		g.Persist();
	}
}
