/*
 * A base reference holding only an ID; the runner product variant adds a name.
 */
namespace LansaVo.Datatier.Maindefs {
	public class Reference {
		public string _id = Maindefs.NullID;
	}

	public class RunnerProductReference : Reference {
		public string name = "";
	}
}
