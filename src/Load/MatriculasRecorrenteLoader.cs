/*
 * Loads one row per recurrent enrolment line for a school year and a set of student process
 * numbers. The profile columns come straight from SQL, while the retention, failing-grade,
 * foreign-language and similar columns stay at their SQL defaults of 0 or empty text. Fetch fills
 * the FETCH_ALUNOS template with two database names and the process numbers, and can narrow the
 * result to one class. GetConfigBaseProperties runs the same template only to read its column
 * layout, dropping the internal LOAD_HELPER_ columns.
 */
using InovarMais.Core;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarMais.Core.Extensions.Collections;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Extensions;
using InovarMais.Core.Shared;

namespace Caracterizacao.Load
{
    class MatriculasRecorrenteLoader
    {

        /// <summary>
        /// Template slots: {0} is the regular-teaching database, {1} is the database holding
        /// students and guardians, and {2} is a comma-separated list of process numbers. The
        /// constant 0 and empty-varchar columns reserve output columns with fixed widths so values
        /// can be written into them later. Ages are the days from birth to 15 Sep or 31 Dec of
        /// AnoLectivo, divided by 365.242199 and floored. For example, a student born 2010-09-16
        /// has 3652 days to 2020-09-15, giving 9.9989 and an age of 9. Enrolment lines with
        /// situation 6 are excluded, and an ASE tier of '&lt;S/D&gt;' is shown as blank.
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
    NacEE.Nacionalidade 'Nacionalidade Encarregado de Educação' ,
	NacMae.Nacionalidade 'Nacionalidade Mãe' ,
	NacPai.Nacionalidade 'Nacionalidade Pai' ,
	floor(datediff(day, I.NASCIMENTO, convert(datetime, '15-09-' + convert(varchar, T.AnoLectivo), 105))/365.242199) [Idade 15 Set],
	floor(datediff(day, I.NASCIMENTO, convert(datetime, '31-12-' + convert(varchar, T.AnoLectivo), 105))/365.242199) [Idade 31 Dez],
	A.NomeAbreviadoParaTurma LOAD_HELPER_Ano, 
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
from {0}.dbo.M_Turma T 
    inner join {0}.dbo.M_OfertaCurricular ON T.PK_Turma = M_OfertaCurricular.FK_Turma 
	inner join {0}.dbo.M_OfertaTurno ON M_OfertaCurricular.PK_OfertaCurricular = M_OfertaTurno.FK_OfertaCurricular 
	inner join {0}.dbo.M_LinhaMatricula LM ON M_OfertaTurno.PK_OfertaTurno = LM.FK_OfertaTurno 
	inner join {0}.dbo.M_Matricula AS M ON LM.FK_Matricula = M.PK_Matricula 
	inner join {1}.dbo.D_NomeAnoEscolar A on T.FK_Ano  = A.PK_NomeAnoEscolar 
	inner join {1}.dbo.I_IdentAluno I on M.FK_Aluno = I.PK_IdentAluno 
	left outer join Nacionalidade_MISI Nac on I.ID_Nacionalidade = Nac.PK_NacionalidadeMISI 
	left outer join Nacionalidade_MISI NacMae on I.ID_Nacionalidade_Mae = NacMae.PK_NacionalidadeMISI 
	left outer join Nacionalidade_MISI NacPai on I.ID_Nacionalidade_Pai = NacPai.PK_NacionalidadeMISI
	left outer join SituacaoMatricula SitMat on LM.FK_SituacaoMatricula  = SitMat.PK_SituacaoMatricula
	left outer join SituacaoEmprego_MISI SitEmpPai on I.ID_SituacaoEmp_Pai = SitEmpPai.PK_SituacaoEmpregoMISI 
	left outer join SituacaoEmprego_MISI SitEmpMae on I.ID_SituacaoEmp_Mae = SitEmpMae.PK_SituacaoEmpregoMISI 
	left outer join FormacaoAcademica_MISI FormAcadPai on I.Codigo_Nivel_Pai = FormAcadPai.Pk_FormacaoAcademicaMISI 
	left outer join FormacaoAcademica_MISI FormAcadMae on I.Codigo_Nivel_Mae = FormAcadMae.Pk_FormacaoAcademicaMISI 
	left outer join {1}.dbo.D_EncarregadoEducacao EE on M.EncarregadoEducacao = EE.Pk_EncarregadoEducacao
	left outer join Parentesco_MISI PEE on EE.Tipo = PEE.ID
    left outer join Nacionalidade_MISI NacEE on EE.FK_Nacionalidade =  NacEE.PK_NacionalidadeMISI
	left outer join SituacaoEmprego_MISI SitEmpEE on EE.FK_SituacaoEmprego = SitEmpEE.PK_SituacaoEmpregoMISI
	left outer join FormacaoAcademica_MISI FormAcadEE on EE.FK_FormacaoProfissional = FormAcadEE.Pk_FormacaoAcademicaMISI 
where T.AnoLectivo = @anoLetivo and I.NumeroProcesso in({2}) and LM.FK_SituacaoMatricula <> 6 ";

        /// <summary>
        /// Passing 0 as the class id means no class filter is applied.
        /// </summary>
        public static DataTable Fetch(IEnumerable<int> processos, int anoLetivo)
        {
            return Fetch(processos, anoLetivo, 0);
        }
        /// <summary>
        /// An empty process list is replaced with the single value 0, so the IN clause stays valid
        /// SQL instead of becoming IN ().
        /// </summary>
        public static DataTable Fetch(IEnumerable<int> processos, int anoLetivo, int idTurma)
        {

            if (processos.Count() == 0)
            {
                processos = new[] { 0 };
            }
            // Process numbers are written into the query text, while the year and the class id are
            // sent as SQL parameters.
            string query = FETCH_ALUNOS.FormatWith(SQL.GetBdName(BdItem.ENSINO_REGULAR),
                SQL.GetBdName(BdItem.SIGRESP), processos.ToCsv());
            var param = new List<System.Data.SqlClient.SqlParameter>();

            // Appending a condition works because the template ends with its WHERE clause. Any
            // idTurma of 0 or less keeps every class.
            if (idTurma > 0)
            {
                query += " and T.pk_turma = @idTurma";
                param.Add(SQL.Parameter("idTurma", idTurma));

            }

            var dados =SQL.Q(BdItem.LAB_RELATORIOS, query, SQL.Parameter("anoLetivo", anoLetivo), param.ToArray());

            // Every column is made writable so that values can be assigned to the placeholder
            // columns of the returned table.
            foreach (var cln in dados.ColumnNames())
            {
                dados.Columns[cln].ReadOnly = false;
            }

            return dados;
        }

        /// <summary>
        /// The template is run with year 0 and process number 1 only to obtain the column names
        /// that a report can show.
        /// </summary>
        public static List<string> GetConfigBaseProperties()
        {
            var dados = SQL.Q(BdItem.LAB_RELATORIOS, FETCH_ALUNOS.FormatWith(SQL.GetBdName(BdItem.ENSINO_REGULAR),
                SQL.GetBdName(BdItem.SIGRESP), 1), SQL.Parameter("anoLetivo", 0));

            // Columns prefixed LOAD_HELPER_ hold internal ids, so they are removed before the
            // names are returned.
            foreach (var col in dados.ColumnNames().Where(n => n.StartsWith("LOAD_HELPER_")))
            {
                dados.Columns.Remove(col);
            }

            return dados.ColumnNames();
        }
    }
}
