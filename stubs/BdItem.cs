// Stand-in for the maker's core library: the databases the suite connects to.
namespace InovarMais.Core.Shared
{
    public enum BdItem
    {
        Saga,
        inovarDados,
        Ident,
        Misi,
        Regular,
        Profissional,
        Recorrente,
        CRUD,
        Candidaturas,
        ENSINO_REGULAR,
        INOVAR_ESTADO,
        LAB_RELATORIOS,
        SIGRESP,
        Secundario
    }
}
