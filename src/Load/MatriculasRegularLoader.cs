/*
 * Builds the student profile table for regular enrolments. One SQL query returns the demographic
 * and family columns plus empty placeholder columns. Fetch then takes the distinct enrolment and
 * student ids from that result and passes them in bulk to the helper loaders for option groups,
 * Portuguese as a non-native language, articulated teaching, retention history and previous-year
 * failing grades. Each row is filled from the returned dictionaries and sets, keyed by enrolment
 * id or student id. A missing key yields 0, "Não" or an empty JSON list.
 */
using InovarMais.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Caracterizacao.Helpers;
using InovarMais.Core.Extensions.Collections;
using InovarMais.Core.Extensions.Data;
using ServiceStack.Text;
using InovarMais.Core.Extensions;
using InovarMais.Core.Shared;

namespace Caracterizacao.Load
{
    class MatriculasRegularLoader
    {
        /// <summary>
        /// Template slots: {0} is the INOVAR_ESTADO database, {1} is the database holding students
        /// and guardians, and {2} is a CSV list of process numbers. Enrolments join their class
        /// directly, and the school year comes from M.Fk_Nivel, which is also exposed as
        /// LOAD_HELPER_IDNivel for the per-row retention match. Guardian, father and mother ages
        /// are computed like the student age at 15 Sep, and are NULL when the birth date is NULL.
        /// Only enrolments in situations 1, 2, 4 or 6 are kept.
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
	floor(datediff(day, EE.DataNascimento, convert(datetime, '15-09-' + convert(varchar, T.AnoLectivo), 105))/365.242199) [Idade Encarregado de Educação],
	SitEmpPai.SituacaoEmp [Sit. Emprego do Pai],
	FormAcadPai.FormacaoAcademica [Form. Académica do Pai],
	floor(datediff(day, I.DataNascimento_Pai, convert(datetime, '15-09-' + convert(varchar, T.AnoLectivo), 105))/365.242199) [Idade Pai],
	SitEmpMae.SituacaoEmp [Sit. Emprego da Mãe],
	FormAcadMae.FormacaoAcademica [Form. Académica da Mãe],
	floor(datediff(day, I.DataNascimento_Mae, convert(datetime, '15-09-' + convert(varchar, T.AnoLectivo), 105))/365.242199) [Idade Mãe],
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
where T.AnoLectivo = @anoLetivo and I.NumeroProcesso in({2}) and M.FK_SituacaoDaMatricula in (1,2,4,6)";

        public static DataTable Fetch(IEnumerable<int> processos, int anoLetivo)
        {
            return Fetch(processos, anoLetivo, 0);
        }
        /// <summary>
        /// Same guard as the recurrent loader: an empty process list becomes {0} so the IN clause
        /// never ends up empty.
        /// </summary>
        public static DataTable Fetch(IEnumerable<int> processos, int anoLetivo, int idTurma)
        {

            if (processos.Count() == 0)
            {
                processos = new[] { 0 };
            }
            string query = FETCH_ALUNOS.FormatWith(SQL.GetBdName(BdItem.INOVAR_ESTADO),
                SQL.GetBdName(BdItem.SIGRESP), processos.ToCsv());
            var param = new List<System.Data.SqlClient.SqlParameter>();

            if (idTurma>0)
            {
                query += " and T.pk_turma = @idTurma";
                param.Add(SQL.Parameter("idTurma", idTurma));

            }

            var dados =SQL.Q(BdItem.LAB_RELATORIOS, query, SQL.Parameter("anoLetivo", anoLetivo), param.ToArray());
            // These id sets are passed to each helper once, instead of querying per row.
            // Enrolment-level data is keyed by idMatricula, and history and grades are keyed by
            // idAluno.
            var ids_matriculas = dados.Distinct("LOAD_HELPER_IDMatricula");
            var ids_alunos = dados.Distinct("LOAD_HELPER_IDAluno");

            var matriculasPortuguesNaoMaterna =
                DisciplinasMatriculaLoader.FetchAlunoPortuguesLinguaNaoMaterna(ids_matriculas);
            var matriculasEnsinoArticulado =  DisciplinasMatriculaLoader.FetchEnsinoArticulado(ids_matriculas);
            var matriculasGruposOpcaoDisciplinar =
                DisciplinasMatriculaLoader.HashGruposOpcaoDisciplinar(ids_matriculas);

            var retencoesPorAno = RetencoesRegularLoader.HashHistoricoAno(ids_alunos,anoLetivo);
            var retencoesTotalAno = RetencoesRegularLoader.HashHistoricoGlobal(ids_alunos);
            // Failing grades are read for anoLetivo - 1. For example, a 2023 report counts
            // failures from 2022.
            var negativasAnoAnterior = NotasDoRegularLoader.GetNegativas(ids_alunos, anoLetivo-1);

            var disciplinasNegativasAnoAnterior =
                NotasDoRegularLoader.DaDisciplinasComNegativas(ids_alunos, anoLetivo - 1);

            var retencoesGlobais = RetencoesRegularLoader.HashAnosHistoricoGlobal(ids_alunos);


            // Every column is made writable so the placeholder columns can be assigned in the loop
            // below.
            foreach (var cln in dados.ColumnNames())
            {
                dados.Columns[cln].ReadOnly = false;
            }

            foreach (DataRow row in dados.Rows)
            {
                var idMatricula = row.Try("LOAD_HELPER_IDMatricula", 0);
                var idAluno = row.Try("LOAD_HELPER_IDAluno", 0);
                var anoAluno = row.Try("LOAD_HELPER_IDNivel", 0);

                // Each tuple is (name, code). The code's membership in Vars.LEI, LEII or LEIII
                // decides which language column gets the name, and a later tuple overwrites an
                // earlier one for the same column. An enrolment with no option groups leaves the
                // three columns as empty strings.
                foreach (var disc in matriculasGruposOpcaoDisciplinar.Try(idMatricula, new List<Tuple<string,int>>()))
                {
                    if (Vars.LEI.Contains(disc.Item2))
                    {
                        row["LE(I)"] = disc.Item1;
                    }
                    if (Vars.LEII.Contains(disc.Item2))
                    {
                        row["LE(II)"] = disc.Item1;
                    }
                    if (Vars.LEIII.Contains(disc.Item2))
                    {
                        row["LE(III)"] = disc.Item1;
                    }
                }

                 //calcular retençoes deste ano de matricula 
                int retNoAnoDeEscolaridadeDesteAluno = 0;
                // The count is how often the current level appears in the student's year history,
                // minus one, so a level seen once counts as no retention. For example, levels [5,
                // 6, 6, 7] with current level 6 give 2 - 1 = 1. A level that is absent gives -1,
                // which is clamped to 0 when written.
                if (retencoesPorAno.ContainsKey(idAluno))
                {
                    retNoAnoDeEscolaridadeDesteAluno =
                        retencoesPorAno[idAluno].Where(ano => ano == anoAluno).Count()-1;
                }

              
                // PLNM is looked up by student id and 'Ensino articulado' by enrolment id, matching
                // what each helper returns.
                row["Portugues lingua não materna"] = matriculasPortuguesNaoMaterna.Contains(idAluno) ? "Sim" : "Não";
                row["Retenções no ano de escolaridade atual"] = (retNoAnoDeEscolaridadeDesteAluno<0) ? 0 : retNoAnoDeEscolaridadeDesteAluno;
                row["Nº de retenções"] = retencoesTotalAno.Try(idAluno, 0);
                row["Ensino articulado"] = matriculasEnsinoArticulado.Contains(idMatricula) ? "Sim" : "Não";
                row["Nº de negativas no ano anterior"] = negativasAnoAnterior.Try(idAluno, 0);
                // The lists are stored as JSON array text through ServiceStack, for example
                // ["A","B"]. A student with no entry gets "[]".
                row["Disciplinas com negativa (no secundário, CIF negativa) no ano anterior"] = JsonSerializer.SerializeToString(disciplinasNegativasAnoAnterior.Try(idAluno, new List<string>()));
                row["Ano de escolaridade das retenções"] = JsonSerializer.SerializeToString(retencoesGlobais.Try(idAluno, new List<string>()));
            }

            return dados;
        }

        /// <summary>
        /// Runs the template with year 0 and process number 1 to read only its columns, then drops
        /// the LOAD_HELPER_ ids.
        /// </summary>
        public static List<string> GetConfigBaseProperties()
        {
            var dados = SQL.Q(BdItem.LAB_RELATORIOS,FETCH_ALUNOS.FormatWith(SQL.GetBdName(BdItem.INOVAR_ESTADO),
                SQL.GetBdName(BdItem.SIGRESP),1), SQL.Parameter("anoLetivo", 0));

            foreach (var col in dados.ColumnNames().Where(n => n.StartsWith("LOAD_HELPER_")))
            {
                dados.Columns.Remove(col);
            }

            return dados.ColumnNames();
        }
    }
}
