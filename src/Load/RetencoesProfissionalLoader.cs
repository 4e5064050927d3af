/*
 * Reads enrolments flagged AlunoRepetente = 1 from the vocational database. HashHistoricoAno
 * lists, per student, the year ids of repeated enrolments for one given year. HashHistoricoGlobal
 * lists, per student, labels for the years they repeated within a fixed set of year ids,
 * translating each id through GetAnosProfissional. Both return an empty dictionary for an empty id
 * list without querying.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using InovarMais.Core;
using InovarMais.Core.Extensions;
using InovarMais.Core.Extensions.Collections;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;

namespace Caracterizacao.Load
{
    public class RetencoesProfissionalLoader
    {
        /// <summary>
        /// Returns one row per matching enrolment line, so the same year can be listed more than
        /// once for a student.
        /// </summary>
        public const string FETCH_HISTORICO_ANO = @"select 
    FK_Aluno ,
    PK_Matricula ,
    FK_Ano
from M_Matricula 
inner join M_LinhaMatricula 
on FK_Matricula = PK_Matricula
inner join M_OfertaTurno
on FK_OfertaTurno = PK_OfertaTurno 
inner join M_OfertaCurricular 
on FK_OfertaCurricular = PK_OfertaCurricular
  inner join M_Turma
on FK_Turma = PK_Turma 
where FK_Ano =@idAno and FK_Aluno in ({0}) and AlunoRepetente = 1  ";

        /// <summary>
        /// {0} takes the year ids and {1} the student ids; grouping by student and year returns
        /// each pair once.
        /// </summary>
        public const string FETCH_HISTORICO_GLOBAL = @"select 
    FK_Aluno ,
    FK_Ano
	from M_Matricula
inner join M_LinhaMatricula 
on FK_Matricula = PK_Matricula
inner join M_OfertaTurno
on FK_OfertaTurno = PK_OfertaTurno 
inner join M_OfertaCurricular 
on FK_OfertaCurricular = PK_OfertaCurricular
  inner join M_Turma
on FK_Turma = PK_Turma 
where FK_Ano in({0}) and FK_Aluno in ({1}) and AlunoRepetente = 1  
group by FK_Aluno , FK_Ano 
order by FK_Aluno";


        public static Dictionary<int, List<int>> HashHistoricoAno(IEnumerable<int> lIDsAlunos, int idAno)
        {
            var result = new Dictionary<int, List<int>>();
            if (lIDsAlunos.Count() == 0)
            {
                return result;
            }
            var q = FETCH_HISTORICO_ANO.FormatWith(string.Join(",", lIDsAlunos));
            foreach (DataRow dr in SQL.Q(BdItem.Profissional, q, SQL.Parameter("idAno", idAno)).Rows)
            {
                // Try returns the student's existing list or a new one, and the reassignment
                // stores a new list the first time a student is seen; rows (7,14),(7,14) give {7:
                // [14, 14]}.
                var lAnos = result.Try(dr.Try("FK_Aluno", 0), new List<int>());
                lAnos.Add(dr.Try("FK_Ano", 0));
                result[dr.Try("FK_Aluno", 0)] = lAnos;
            }

            return result;
        }

        public static Dictionary<int, string> GetAnosProfissional()
        {
            return new Dictionary<int, string>()
            {
                {14, "10º(Pro)"},
                {15, "11º(Pro)"},
                {16, "12º(Pro)"}
            };
        }

        public static Dictionary<int, List<string>> HashHistoricoGlobal(IEnumerable<int> lIDsAlunos)
        {
            var result = new Dictionary<int, List<string>>();
            if (lIDsAlunos.Count() == 0)
            {
                return result;
            }
            var anosAluno = GetAnosProfissional();
            var anosFiltro = new[] { 14, 15, 16 };

            var q = FETCH_HISTORICO_GLOBAL.FormatWith(string.Join(",", anosFiltro), string.Join(",", lIDsAlunos));
            // No parameters are needed because both lists are already written into the query text.
            foreach (DataRow dr in SQL.Q(BdItem.Profissional, q, SQL.EmptyParam).Rows)
            {
                var idAluno = dr.Try("FK_Aluno", 0);
                var idAno = dr.Try("FK_Ano", 0);
                var lAnos = result.Try(idAluno, new List<string>());
                lAnos.Add(anosAluno.Try(idAno, ""));
                result[idAluno] = lAnos;
            }

            return result;
        }

    }
}
