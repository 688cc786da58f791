using System.Collections.Generic;

namespace XmlToDatabaseConverter
{
	/// <summary>
	/// The document posted for a version's performance budgets.
	/// </summary>
	public class BudgetData
	{
		public List<rockyBudgetVariables> rockyBudgets { get; set; }
	}

	public class rockyBudgetVariables
	{
		public string set { get; set; }
		public string category { get; set; }
		public float budgetValue { get; set; }
	}
}
