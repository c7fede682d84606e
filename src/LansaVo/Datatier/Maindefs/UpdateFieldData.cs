/*
 * Records one field change by name with its old and new values; the parameterless constructor
 * leaves the name empty and both values null.
 */
namespace LansaVo.Datatier.Maindefs {
	public class UpdateFieldData {
		public string fieldName = "";
		public object oldValue;
		public object newValue;

		public UpdateFieldData() {
		}

		public UpdateFieldData(string fieldName, object oldValue, object newValue) {
			this.fieldName = fieldName;
			this.oldValue = oldValue;
			this.newValue = newValue;
		}
	}
}
