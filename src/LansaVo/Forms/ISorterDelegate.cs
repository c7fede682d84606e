/*
 * Callback contract through which a sorter reports its new list of quality-order comparers.
 */
using System.Collections.Generic;
using LansaVo.Datatier.Maindefs;

namespace LansaVo.Forms;

public interface ISorterDelegate {
	void sorterDidChangeSorts(List<IComparer<QualityOrder>> sorts);
}
