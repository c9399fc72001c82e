namespace TorleRen
{
	/**
	 * Tipos de miembro que se buscan por huella.
	 * */
	public enum UserType
	{
		/// <summary>
		/// This is the only member, so its underlying value is 0.
		/// </summary>
		MEMBER_STUDENT,
	}
}
