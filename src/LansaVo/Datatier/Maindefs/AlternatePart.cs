/*
 * Holds one alternate part for a quality order; its IDs default to NullID and every text field to
 * an empty string, so none start null.
 */
namespace LansaVo.Datatier.Maindefs {
	public class AlternatePart {
		public string _id = Maindefs.NullID;
		public string qualityPartStatus_id = Maindefs.NullID;
		public string interchangeCode = "";
		public string inventoryNumber = "";
		public string partGrade = "";
		public string location = "";
		public string stockNumber = "";
		public string tagNumber = "";
		public string inventoryPartNotes = "";
		public string internalInventoryPartNotes = "";
		public string PartDescription = "";
	}
}
