/*
 * Builds the same kind of profile table from the Profissional database, with an optional class
 * filter. One query walks class, curricular offering, shift offering and enrolment line to the
 * enrolment. It reads identity data from the Candidaturas database and lookup tables from the CRUD
 * database, and drops enrolment lines in situation 6. Only the retention columns are filled
 * afterwards, from RetencoesProfissionalLoader merged with RetencoesRegularLoader's history. The
 * language, PLNM, 'Ensino articulado' and negative-grade columns keep their query defaults.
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

    internal class MatriculasProfissionalLoader
    {
        /// <summary>
        /// Here the year comes from the class (T.FK_Ano), not the enrolment level, and
        /// '&lt;S/D&gt;' in EscalaoAse becomes an empty string. {0} is the Candidaturas database,
        /// {1} the process numbers and {2} the CRUD database holding the _MISI tables. Unprefixed
        /// tables are read from the Profissional database the query runs in.
        /// </summary>
        public const string FETCH_ALUNOS = @"select distinct 
    I.Pk_IdentAluno LOAD_HELPER_IDAluno ,
    M.Pk_Matricula LOAD_HELPER_IDMatricula,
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
    A.PK_NomeAnoEscolar LOAD_HELPER_IDAno, 
    NacEE.Nacionalidade 'Nacionalidade Encarregado de Educação' ,
	NacMae.Nacionalidade 'Nacionalidade Mãe' ,
	NacPai.Nacionalidade 'Nacionalidade Pai' ,
	floor(datediff(day, I.NASCIMENTO, convert(datetime, '15-09-' + convert(varchar, T.AnoLectivo), 105))/365.242199) [Idade 15 Set],
	floor(datediff(day, I.NASCIMENTO, convert(datetime, '31-12-' + convert(varchar, T.AnoLectivo), 105))/365.242199) [Idade 31 Dez],
	A.Designacao LOAD_HELPER_Ano, 
	case when M.EscalaoAse = '<S/D>' then '' else M.EscalaoAse end [Escalão ASE] ,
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
from M_Turma T 
    inner join M_OfertaCurricular oc ON T.PK_Turma = oc.FK_Turma 
	inner join M_OfertaTurno ot ON oc.PK_OfertaCurricular = ot.FK_OfertaCurricular 
	inner join M_LinhaMatricula LM ON ot.PK_OfertaTurno = LM.FK_OfertaTurno 
	inner join M_Matricula AS M ON LM.FK_Matricula = M.PK_Matricula 
	inner join D_NomeAnoEscolar A on T.FK_Ano  = A.PK_NomeAnoEscolar 
	inner join {0}.dbo.I_IdentAluno I on M.FK_Aluno = I.PK_IdentAluno 
	left outer join {2}.dbo.Nacionalidade_MISI Nac on I.ID_Nacionalidade = Nac.PK_NacionalidadeMISI 
	left outer join {2}.dbo.Nacionalidade_MISI NacMae on I.ID_Nacionalidade_Mae = NacMae.PK_NacionalidadeMISI 
	left outer join {2}.dbo.Nacionalidade_MISI NacPai on I.ID_Nacionalidade_Pai = NacPai.PK_NacionalidadeMISI
	left outer join D_SituacaoMatricula SitMat on LM.FK_SituacaoMatricula  = SitMat.PK_SituacaoMatricula
	left outer join {2}.dbo.SituacaoEmprego_MISI SitEmpPai on I.ID_SituacaoEmp_Pai = SitEmpPai.PK_SituacaoEmpregoMISI 
	left outer join {2}.dbo.SituacaoEmprego_MISI SitEmpMae on I.ID_SituacaoEmp_Mae = SitEmpMae.PK_SituacaoEmpregoMISI 
	left outer join {2}.dbo.FormacaoAcademica_MISI FormAcadPai on I.Codigo_Nivel_Pai = FormAcadPai.Pk_FormacaoAcademicaMISI 
	left outer join {2}.dbo.FormacaoAcademica_MISI FormAcadMae on I.Codigo_Nivel_Mae = FormAcadMae.Pk_FormacaoAcademicaMISI 
	left outer join D_EncarregadoEducacao EE on M.EncarregadoEducacao = EE.Pk_EncarregadoEducacao
	left outer join D_ParentescoMISI PEE on EE.Tipo = PEE.ID
    left outer join {2}.dbo.Nacionalidade_MISI NacEE on EE.FK_Nacionalidade =  NacEE.PK_NacionalidadeMISI
	left outer join {2}.dbo.SituacaoEmprego_MISI SitEmpEE on EE.FK_SituacaoEmprego = SitEmpEE.PK_SituacaoEmpregoMISI
	left outer join {2}.dbo.FormacaoAcademica_MISI FormAcadEE on EE.FK_FormacaoProfissional = FormAcadEE.Pk_FormacaoAcademicaMISI 
where T.AnoLectivo = @anoLetivo and LM.FK_SituacaoMatricula <> 6 and I.NumeroProcesso in({1})";

        /// <summary>
        /// An idTurma of 0 means no class filter.
        /// </summary>
        public static DataTable Fetch(IEnumerable<int> processos, int anoLetivo)
        {
            return Fetch(processos, anoLetivo, 0);
        }

        public static DataTable Fetch(IEnumerable<int> processos, int anoLetivo, int idTurma)
        {
            if (processos.Count() == 0)
            {
                processos = new List<int>() { 0 };
            }
            var sqlStatement = FETCH_ALUNOS.FormatWith(SQL.GetBdName(BdItem.Candidaturas), processos.ToCsv(), SQL.GetBdName(BdItem.CRUD));

            var lista = new List<SqlParameter>();
            // The filter is appended after the IN list, so it joins the existing WHERE with AND.
            // The class ID is passed as a parameter.
            if (idTurma > 0)
            {
                sqlStatement += " and T.pk_turma = @idTurma";
                lista.Add(SQL.Parameter("idTurma", idTurma));
            }

            var rTable = SQL.Q(BdItem.Profissional, sqlStatement,
                SQL.Parameter("anoLetivo", anoLetivo), lista.ToArray());

            var iDsAluno = rTable.Distinct("LOAD_HELPER_IDAluno");

            // One history per distinct LOAD_HELPER_IDAno; each row below reads its own year's.
            var lHashHistoricoAno = rTable.Distinct("LOAD_HELPER_IDAno")
                .ToDictionary(iAno => iAno, iAno => RetencoesProfissionalLoader.HashHistoricoAno(iDsAluno, iAno));
            // Here the global history is a list of strings per student, not a count. The loop
            // below appends each student's regular-course retention years, so the count and the
            // JSON cover both sources.
            var lHashHistoricoGlobal = RetencoesProfissionalLoader.HashHistoricoGlobal(iDsAluno);

            foreach (var item in RetencoesRegularLoader.HashAnosHistoricoGlobal(iDsAluno))
            {
                // The list is stored back so that a student found only in the regular history
                // still gets an entry.
                var current = lHashHistoricoGlobal.Try(item.Key, new List<string>());
                current.AddRange(item.Value);
                lHashHistoricoGlobal[item.Key] = current;
            }



            foreach (string item in rTable.ColumnNames())
            {
                rTable.Columns[item].ReadOnly = false;
            }

            foreach (DataRow item in rTable.Rows)
            {
                var idAluno = item.Try("LOAD_HELPER_IDAluno", 0);
                var lHashHistoricoAnoAluno = lHashHistoricoAno[item.Try("LOAD_HELPER_IDAno", 0)].Try(idAluno, new List<int>());

                // The count is the length of the merged list: two vocational entries and one
                // regular year give 3. Unlike the other loader, nothing is subtracted for the
                // current year.
                item["Nº de retenções"] = lHashHistoricoGlobal.Try(idAluno, new List<string>()).Count;
                item["Ano de escolaridade das retenções"] = JsonSerializer.SerializeToString(lHashHistoricoGlobal.Try(idAluno, new List<string>()));
                item["Retenções no ano de escolaridade atual"] = lHashHistoricoAnoAluno.Count();

            }

            return rTable;
        }

        /// <summary>
        /// Runs the same schema probe as MatriculasProfijLoader, this time against the Profissional
        /// database with this query's placeholder order.
        /// </summary>
        public static List<string> GetConfigBaseProperties()
        {
            var rTable = SQL.Q(BdItem.Profissional, FETCH_ALUNOS.FormatWith(SQL.GetBdName(BdItem.Candidaturas), 1, SQL.GetBdName(BdItem.CRUD)),
            SQL.Parameter("anoLetivo", 0));

            foreach (string item in rTable.ColumnNames().Where(n => n.StartsWith("LOAD_HELPER_")))
            {
                rTable.Columns.Remove(item);
            }

            return rTable.ColumnNames();
        }
    }
}
