namespace TorleRen
{
	/**
	 * Códigos de resultado de las operaciones con huellas (getIdfromFP, insertMembers).
	 * */
	public enum ErrorNum
	{
		/// <summary>
		/// Values follow declaration order: OK is 0, then 1 and 2.
		/// </summary>
		OK = 0,
		ERROR_FIELD_NOT_FOUND,
		ERROR_UNKNOWN_USER,
	}
}
