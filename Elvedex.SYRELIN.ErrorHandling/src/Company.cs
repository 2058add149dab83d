/*
 * Company identifiers, implicitly numbered from zero in declaration order, so reordering renumbers
 * them.
 */
namespace Elvedex.SYRELIN.ErrorHandling
{
    public enum Company
    {
        RennoRia,
        Elvedex,
        ElvedexIT,
        Ascon,
        Prisarix,
        TELVENEX_RKS,
        Test
    }
}
