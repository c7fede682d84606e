/*
 * Lets a type reapply its styles when given a Theme from LansaVo.Styles.
 */
using static LansaVo.Styles;

namespace LansaVo.Interfaces;
public interface IStyleable
{
    void RefreshStyles(Theme theme);
}
