/*
 * Holds what is known about one connected peer: a fixed ID and Lidgren connection, plus a role,
 * partner ID, name and company name that can change after creation.
 */
using Lidgren.Network;

namespace PizzasPlease.Server
{
	class ConnectionInfo
	{
		public int ID { get; }
		public NetConnection connection { get; }
		public Role role { get; set; }
		/// <summary>
		/// Not set by the constructor, so it stays 0 until assigned.
		/// </summary>
		public int partnerID { get; set; }
		public string name { get; set; }
		public string companyName { get; set; }
		public ConnectionInfo(int ID, NetConnection connection, Role role)
		{
			this.ID = ID;
			this.connection = connection;
			this.role = role;
		}

		override public string ToString()
		{
			// Unset name or company prints as empty text, since concatenating a null string adds
			// nothing.
			return "ID: " + ID.ToString()
				+ " connection: " + connection.ToString()
				+ " role: " + role.ToString()
				+ " name: " + name
				+ " company: " + companyName
				+ " partnerID: " + partnerID.ToString();

		}
	}
}
