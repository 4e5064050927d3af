/*
 * Builds the profile table for the given process numbers in one school year. A single query in the
 * CRUD database reaches the secondary and Candidaturas databases by name and returns one row per
 * enrolment, with profile columns and placeholder columns. The enrolment and student IDs from that
 * result then drive lookups in DisciplinasMatriculaLoader, RetencoesRegularLoader and
 * NotasDoProfijLoader. Their results are written into the placeholders row by row.
 * GetConfigBaseProperties runs the same query only to learn its columns.
 */
namespace Caracterizacao.Load
{
    using Caracterizacao.Helpers;
    using InovarMais.Core;
    using InovarMais.Core.Shared;
    using InovarMais.Core.Extensions;
    using InovarMais.Core.Extensions.Collections;
    using InovarMais.Core.Extensions.Data;
    using ServiceStack.Text;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;

    internal class MatriculasProfijLoader
    {
        /// <summary>
        /// Placeholders start as 0 or as empty strings cast to varchar, so the columns can hold
        /// what Fetch writes later. LOAD_HELPER_ columns carry IDs for Fetch and are not listed as
        /// profile columns. Ages are whole years: the days from birth to 15 September or 31
        /// December of AnoLectivo, divided by 365.242199 and floored, so 5,479 days gives 15.001
        /// and then 15. {0} and {1} are database names and {2} the process numbers.
        /// </summary>
        public const string FETCH_ALUNOS = @"select distinct 
    I.Pk_IdentAluno LOAD_HELPER_IDAluno ,
    M.Pk_Matricula LOAD_HELPER_IDMatricula,
    M.Fk_Nivel LOAD_HELPER_IDNivel,
	I.NumeroProcesso LOAD_HELPER_Processo, 
	0  'Retenções no ano de escolaridade atual',
	0  'Nº de retenções',
    0  'Nº de negativas no ano anterior',
    CAST('' AS varchar(4000))   'Disciplinas com negativa (no secundário, CIF negativa) no ano anterior',
    CAST('' AS varchar(4000))   'Ano de escolaridade das retenções',
	CAST('' AS varchar(50)) [LE(I)],
	CAST('' AS varchar(50)) [LE(II)],
	CAST('' AS varchar(50)) [LE(III)],
    CAST('' AS varchar(50)) [Ensino articulado],
	CAST('' AS varchar(50)) [Portugues lingua não materna],
	case when I.SEXO = 'M' then 'Masculino' else 'Feminino' end Sexo,	
	Nac.Nacionalidade Nacionalidade,
    NacEE.Nacionalidade 'Nacionalidade Encarregado de Educação' ,
	NacMae.Nacionalidade 'Nacionalidade Mãe' ,
	NacPai.Nacionalidade 'Nacionalidade Pai' ,
	floor(datediff(day, I.NASCIMENTO, convert(datetime, '15-09-' + convert(varchar, T.AnoLectivo), 105))/365.242199) [Idade 15 Set],
	floor(datediff(day, I.NASCIMENTO, convert(datetime, '31-12-' + convert(varchar, T.AnoLectivo), 105))/365.242199) [Idade 31 Dez],
	A.NomeAbreviadoParaTurma LOAD_HELPER_Ano, 
	M.EscalaoAse [Escalão ASE],
    case when M.AlunoComNEE = 1 then 'Sim' else 'Não' end NEE,
	PEE.Parentesco [Parentesco do Encarregado de Educação],
	SitEmpPai.SituacaoEmp [Sit. Emprego do Pai],
	FormAcadPai.FormacaoAcademica [Form. Académica do Pai],
	SitEmpMae.SituacaoEmp [Sit. Emprego da Mãe],
	FormAcadMae.FormacaoAcademica [Form. Académica da Mãe],
    SitEmpEE.SituacaoEmp [Sit. Emprego do Encarregado de Educação],
    FormAcadEE.FormacaoAcademica [Form. Académica do Encarregado de Educação] ,
    case when   m.TemComputador = 1 then 'Sim' else 'Não' end  'PC' ,
    case when m.TemInternet = 1 then 'Sim' else 'Não' end  'Internet'
from {0}.dbo.M_Turma T 
	inner join {0}.dbo.M_Matricula M on T.PK_Turma = M.FK_Turma 
	inner join {1}.dbo.D_NomeAnoEscolar A on M.FK_Nivel  = A.PK_NomeAnoEscolar 
	inner join {1}.dbo.I_IdentAluno I on M.FK_Aluno = I.PK_IdentAluno 
	left outer join Nacionalidade_MISI Nac on I.ID_Nacionalidade = Nac.PK_NacionalidadeMISI 
	left outer join Nacionalidade_MISI NacMae on I.ID_Nacionalidade_Mae = NacMae.PK_NacionalidadeMISI 
	left outer join Nacionalidade_MISI NacPai on I.ID_Nacionalidade_Pai = NacPai.PK_NacionalidadeMISI
	left outer join SituacaoMatricula SitMat on M.FK_SituacaoDaMatricula = SitMat.PK_SituacaoMatricula
	left outer join SituacaoEmprego_MISI SitEmpPai on I.ID_SituacaoEmp_Pai = SitEmpPai.PK_SituacaoEmpregoMISI 
	left outer join SituacaoEmprego_MISI SitEmpMae on I.ID_SituacaoEmp_Mae = SitEmpMae.PK_SituacaoEmpregoMISI 
	left outer join FormacaoAcademica_MISI FormAcadPai on I.Codigo_Nivel_Pai = FormAcadPai.Pk_FormacaoAcademicaMISI 
	left outer join FormacaoAcademica_MISI FormAcadMae on I.Codigo_Nivel_Mae = FormAcadMae.Pk_FormacaoAcademicaMISI 
	left outer join {1}.dbo.D_EncarregadoEducacao EE on M.Fk_EncarregadoEducacao = EE.Pk_EncarregadoEducacao
	left outer join Parentesco_MISI PEE on EE.Tipo = PEE.ID
    left outer join Nacionalidade_MISI NacEE on EE.FK_Nacionalidade =  NacEE.PK_NacionalidadeMISI
	left outer join SituacaoEmprego_MISI SitEmpEE on EE.FK_SituacaoEmprego = SitEmpEE.PK_SituacaoEmpregoMISI
	left outer join FormacaoAcademica_MISI FormAcadEE on EE.FK_FormacaoProfissional = FormAcadEE.Pk_FormacaoAcademicaMISI 
where T.AnoLectivo = @anoLetivo and I.NumeroProcesso in({2})";

        public static DataTable Fetch(IEnumerable<int> processos, int anoLetivo)
        {
            // As in DisciplinasMatriculaLoader, a lone 0 keeps the IN list from being empty.
            if (processos.Count() == 0)
            {
                processos = new List<int>() { 0 };
            }
            var rTable = SQL.Q(BdItem.CRUD, FETCH_ALUNOS.FormatWith(SQL.GetBdName(BdItem.Secundario), SQL.GetBdName(BdItem.Candidaturas), processos.ToCsv()),
                SQL.Parameter("anoLetivo", anoLetivo));

            var iDsMatricula = rTable.Distinct("LOAD_HELPER_IDMatricula");
            var iDsAluno = rTable.Distinct("LOAD_HELPER_IDAluno");

            var lAlunosPLNM = DisciplinasMatriculaLoader.FetchAlunoPortuguesLinguaNaoMaterna(iDsMatricula);
            var lEnsinoArticulado = DisciplinasMatriculaLoader.FetchEnsinoArticulado(iDsMatricula);
            var lHashPropriedadesGOP = DisciplinasMatriculaLoader.HashGruposOpcaoDisciplinar(iDsMatricula);

            // The year history is compared below with each row's level ID. The global history
            // gives a retention count, and HashAnosHistoricoGlobal gives the list written as 'Ano
            // de escolaridade das retenções'.
            var lHashHistoricoAno = RetencoesRegularLoader.HashHistoricoAno(iDsAluno, anoLetivo);
            var lHashHistoricoGlobal = RetencoesRegularLoader.HashHistoricoGlobal(iDsAluno);

            // Negative grades are taken from the year before anoLetivo.
            var lHashNegativas = NotasDoProfijLoader.DaDisciplinasComNegativasBasico(iDsAluno, anoLetivo - 1);

            var lHashAnos = RetencoesRegularLoader.HashAnosHistoricoGlobal(iDsAluno);

            // Columns must be writable before rows are set, because assigning to a read-only
            // DataColumn throws.
            foreach (string item in rTable.ColumnNames())
            {
                rTable.Columns[item].ReadOnly = false;
            }

            foreach (DataRow item in rTable.Rows)
            {
                var lIDMatricula = item.Try("LOAD_HELPER_IDMatricula", 0);
                var lIdAluno = item.Try("LOAD_HELPER_IDAluno", 0);
                var lAnoAluno = item.Try("LOAD_HELPER_IDNivel", 0);

                // Each option-group discipline fills every LE slot whose Vars set holds its group
                // ID. When two disciplines match the same slot, the later one overwrites the
                // earlier.
                foreach (var item2 in lHashPropriedadesGOP.Try(lIDMatricula, new List<System.Tuple<string, int>>()))
                {
                    if (Vars.LEI.Contains(item2.Item2))
                    {
                        item["LE(I)"] = item2.Item1;
                    }
                    if (Vars.LEII.Contains(item2.Item2))
                    {
                        item["LE(II)"] = item2.Item1;
                    }
                    if (Vars.LEIII.Contains(item2.Item2))
                    {
                        item["LE(III)"] = item2.Item1;
                    }
                }

                var lRetencoesNoAno = 0;
                if (lHashHistoricoAno.ContainsKey(lIdAluno))
                {
                    // One match is taken as the current year and not counted, and a negative
                    // result is stored as 0: history levels 7, 8, 8 at level 8 give 2 - 1 = 1,
                    // while no match gives -1, which is stored as 0.
                    lRetencoesNoAno = lHashHistoricoAno[lIdAluno].Where(ano => ano == lAnoAluno).Count() - 1;
                }

                // PLNM is tested by student ID and 'Ensino articulado' by enrolment ID, matching
                // what each lookup returns.
                item["Portugues lingua não materna"] = lAlunosPLNM.Contains(lIdAluno) ? "Sim" : "Não";
                item["Retenções no ano de escolaridade atual"] = lRetencoesNoAno < 0 ? 0 : lRetencoesNoAno;
                item["Nº de retenções"] = lHashHistoricoGlobal.Try(lIdAluno, 0);
                item["Ensino articulado"] = lEnsinoArticulado.Contains(lIDMatricula) ? "Sim" : "Não";
                // A student with no entry gets 0 and '[]'. The same list feeds both the count and
                // the JSON array of subject names.
                item["Nº de negativas no ano anterior"] = lHashNegativas.Try(lIdAluno, new List<string>()).Count();
                item["Disciplinas com negativa (no secundário, CIF negativa) no ano anterior"] = JsonSerializer.SerializeToString(lHashNegativas.Try(lIdAluno, new List<string>()));
                item["Ano de escolaridade das retenções"] = JsonSerializer.SerializeToString(lHashAnos.Try(lIdAluno, new List<string>()));
            }

            return rTable;
        }

        /// <summary>
        /// Runs FETCH_ALUNOS with process 1 and year 0 to read the column schema, removes the
        /// helper columns and returns the remaining names in query order.
        /// </summary>
        public static List<string> GetConfigBaseProperties()
        {
            var rTable = SQL.Q(BdItem.CRUD, FETCH_ALUNOS.FormatWith(SQL.GetBdName(BdItem.Secundario), SQL.GetBdName(BdItem.Candidaturas), 1),
                SQL.Parameter("anoLetivo", 0));

            foreach (string item in rTable.ColumnNames().Where(n => n.StartsWith("LOAD_HELPER_")))
            {
                rTable.Columns.Remove(item);
            }

            return rTable.ColumnNames();
        }
    }
}
