namespace DatabaseManager
{
	/// <summary>
	/// Why a product's row yields no connection string; GetConnectionString stores it in the row's Status.
	/// </summary>
	public enum enDatabaseConnectionResponse
	{
		DataSourceIsNotValid,
		ProviderIsNotValid
	}
}
