/*
 * Declares two plain enums: KoliDurum with five states and KoliTur with six kinds.
 */
namespace Kargo
{
    public enum KoliDurum { Icerde, Tutuluyor, Ucuyor, Yerde, Gidiyor }
    public enum KoliTur { Kucuk, Orta, Buyuk, Sandik, Yayli, Kafes }
}
