/*
 * Counts failing grades and lists failed subjects per student for one school year, reading from
 * the regular database. Both public entry points first call AlunosSecundario, which takes the
 * highest year among the students' enrolments that year and chooses the secondary path when it is
 * 14, 15 or 16. The secondary path reads grade lines directly with SQL. The basic path loads each
 * enrolment's final scores through ExamesService and treats numeric grades below 3 as negatives.
 * Student ids go into each query's IN list as text, an empty set as a lone 0 that matches no row,
 * the school year goes in as a parameter, and results are keyed by student id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Caracterizacao.Helpers;
using InovarMais.Core;
using InovarMais.Core.Extensions;
using InovarMais.Core.Extensions.Collections;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;
using InovarServices.EnsinoBasico;

namespace Caracterizacao.Load
{
    public class NotasDoRegularLoader
    {
        /// <summary>
        /// Returns a single max(fk_ano) over all the given students, so a mixed group follows the
        /// path of its highest year.
        /// </summary>
        public const string QUERY_ANO_MATRICULAS = @"select max(fk_ano)
    from M_Matricula 
    inner join m_turma 
    on pk_turma = fk_turma 
 where fk_aluno in ({0}) and anoLectivo = @anoLetivo";

        /// <summary>
        /// Yields one row only for students with at least one matching grade line, so students
        /// without negatives produce no row.
        /// </summary>
        public const string QUERY_NEGATIVAS_SECUNDARIO = @"select fk_aluno , count(pk_linhamatriculanotassecundario) as negativas
   from m_turma
   inner join m_matricula on pk_turma = fk_turma
   inner join m_linhamatricula on pk_matricula = fk_matricula
   inner join m_linhamatriculanotas on pk_linhamatricula = fk_linhamatricula
   inner join m_linhamatriculanotassecundario on pk_linhamatriculanota = fk_linhamatriculanotas
where fk_aluno in ({0}) and AnoLectivo = @anoLetivo and FK_Avaliacao IN (2, 4, 5)
group by fk_aluno";

        /// <summary>
        /// The path is chosen once for the whole id set, which costs one query for the year before
        /// the grade queries run.
        /// </summary>
        public static Dictionary<int, int> GetNegativas(IEnumerable<int> idsAlunos, int anoLetivo)
        {
            return AlunosSecundario(idsAlunos, anoLetivo)
                ? DaNegativasSecundario(idsAlunos, anoLetivo)
                : DaNegativasBasico(idsAlunos, anoLetivo);
        }

        /// <summary>
        /// Uses the same secondary-or-basic choice as GetNegativas, so the count and the subject
        /// list for a student come from the same source.
        /// </summary>
        public static Dictionary<int, List<string>> DaDisciplinasComNegativas(IEnumerable<int> idsAlunos, int anoLetivo)
        {
            return AlunosSecundario(idsAlunos, anoLetivo)
                ? DaDisciplinasComNegativasSecundario(idsAlunos, anoLetivo)
                : DaDisciplinasComNegativasBasico(idsAlunos, anoLetivo);
        }

        public static Dictionary<int, int> DaNegativasSecundario(IEnumerable<int> idsAlunos, int anoLetivo)
        {
            var result = new Dictionary<int, int>();
            // Students with no matching grade lines get no key here, so callers must handle a
            // missing id rather than expect a 0.
            using (var dt = SQL.Q(BdItem.Regular, QUERY_NEGATIVAS_SECUNDARIO.FormatWith(idsAlunos.DefaultIfEmpty().ToCsv()), SQL.Parameter("anoLetivo", anoLetivo)))
            {
                foreach (DataRow r in dt.Rows)
                {
                    var idAluno = DataRows.Try(r, "fk_aluno", 0);
                    var negativas = DataRows.Try(r, "negativas", 0);
                    result[idAluno] = negativas;
                }
            }
            return result;
        }

        public static Dictionary<int, List<string>> DaDisciplinasComNegativasSecundario(IEnumerable<int> idsAlunos, int anoLetivo)
        {
            var result = new Dictionary<int, List<string>>();

            var idsAlunosList = idsAlunos.ToList();
            // Every requested id is given an empty list first, so students with no failed subjects
            // still appear and the Add below finds a list for any id returned by the query.
            idsAlunosList.ForEach(x => { result[x] = new List<string>(); });

            // Uses the same grade filters as QUERY_NEGATIVAS_SECUNDARIO and joins through the
            // curricular offer to get the subject name, with one row per matching grade line.
            const string q = @"select fk_aluno , NomeExtenso
                       from m_turma
                       inner join m_matricula on pk_turma = fk_turma
                       inner join m_linhamatricula on pk_matricula = fk_matricula
                       inner join m_linhamatriculanotas on pk_linhamatricula = fk_linhamatricula
                       inner join m_linhamatriculanotassecundario on pk_linhamatriculanota = fk_linhamatriculanotas
                       inner join M_OfertaTurno on PK_OfertaTurno = FK_OfertaTurno
                       inner join M_OfertaCurricular on PK_OfertaCurricular = FK_OfertaCurricular
                       inner join C_MatrizCurricular on PK_MatrizCurricular  = FK_MatrizCurricular 
                       inner join C_Disciplina on PK_Disciplina  = FK_Disciplina 
                    where fk_aluno in ({0}) and AnoLectivo = @anoLetivo and FK_Avaliacao IN (2, 4, 5)";

            using (
                var dt = SQL.Q(BdItem.Regular, q.FormatWith(idsAlunos.DefaultIfEmpty().ToCsv()), SQL.Parameter("anoLetivo", anoLetivo)))
            {
                foreach (DataRow r in dt.Rows)
                {
                    var idAluno = DataRows.Try(r, "fk_aluno", 0);
                    var disciplina = DataRows.Try(r, "NomeExtenso", "");
                    result[idAluno].Add(disciplina);
                }
            }
            return result;
        }

        /// <summary>
        /// Each enrolment row replaces the student's value, so a student with several enrolments in
        /// the year keeps the count of the last row read.
        /// </summary>
        public static Dictionary<int, int> DaNegativasBasico(IEnumerable<int> idsAlunos, int anoLetivo)
        {
            var result = new Dictionary<int, int>();
            var service = new ExamesService();
            const string q = @"select pk_matricula , fk_aluno  from m_matricula 
join m_turma  on fk_turma = pk_turma
where fk_aluno in ({0}) and anoLectivo = @anoLetivo";
            using (
                var dt = SQL.Q(BdItem.Regular, q.FormatWith(idsAlunos.DefaultIfEmpty().ToCsv()), SQL.Parameter("anoLetivo", anoLetivo)))
            {
                foreach (DataRow r in dt.Rows)
                {
                    var idAluno = DataRows.Try(r, "fk_aluno", 0);
                    var matricula = DataRows.Try(r, "pk_matricula", 0);
                    // The && short-circuits, so double.Parse runs only on values that passed
                    // Utils.IsNumeric; for example, final grades "2", "3" and "4" give a count of
                    // 1.
                    result[idAluno] =
                        service.GetFinalScore(matricula)
                            .Where(x => Utils.IsNumeric(x.NotaFinal) && double.Parse(x.NotaFinal) < 3)
                            .Count();
                }
            }

            return result;
        }

        /// <summary>
        /// Maps subject id to full name; an empty input returns early because an empty IN () list
        /// is invalid SQL.
        /// </summary>
        private static Dictionary<int, string> HashDisciplinas(IEnumerable<int> idsDisciplinas)
        {
            var result = new Dictionary<int, string>();
            if (idsDisciplinas.Count() == 0)
            {
                return result;
            }

            foreach (
                DataRow r in
                    SQL.Q(BdItem.Regular,
                        @"select * from c_disciplina where pk_disciplina in({0})".FormatWith(
                            idsDisciplinas.ToCsv()), SQL.EmptyParam).Rows)
            {
                // Repeated ids collapse because the IN list matches each subject once and the
                // dictionary key is overwritten.
                result[DataRows.Try(r, "pk_disciplina", 0)] = DataRows.Try(r, "NomeExtenso", "");
            }

            return result;
        }

        /// <summary>
        /// Unlike the secondary variant, ids are not pre-seeded, so students without an enrolment
        /// in the year are absent from the result.
        /// </summary>
        public static Dictionary<int, List<string>> DaDisciplinasComNegativasBasico(IEnumerable<int> idsAlunos,
            int anoLetivo)
        {
            var result = new Dictionary<int, List<string>>();
            var service = new ExamesService();
            const string q = @"select pk_matricula , fk_aluno  from m_matricula 
join m_turma  on fk_turma = pk_turma
where fk_aluno in ({0}) and anoLectivo = @anoLetivo";
            using (
                var dt = SQL.Q(BdItem.Regular, q.FormatWith(idsAlunos.DefaultIfEmpty().ToCsv()), SQL.Parameter("anoLetivo", anoLetivo)))
            {
                foreach (DataRow r in dt.Rows)
                {
                    var idAluno = DataRows.Try(r, "fk_aluno", 0);
                    var matricula = DataRows.Try(r, "pk_matricula", 0);
                    var disciplinas =
                        service.GetFinalScore(matricula)
                            .Where(x => Utils.IsInteger(x.NotaFinal) && int.Parse(x.NotaFinal) < 3)
                            .Select(x => x.PK_Disciplina);
                    // Subject names are deduplicated through HashDisciplinas, so a subject failed
                    // in two scores appears once.
                    result[idAluno] = HashDisciplinas(disciplinas).Select(x => x.Value).ToList();
                }
            }
            return result;
        }

        public static bool AlunosSecundario(IEnumerable<int> idsAlunos, int anoLetivo)
        {
            var niveisSecundario = new List<int> {14, 15, 16};
            // A fallback year of 0 is not in the list, so it selects the basic path.
            return niveisSecundario.Contains(DaAnoAlunos(idsAlunos, anoLetivo));
        }

        private static int DaAnoAlunos(IEnumerable<int> idsAlunos, int anoLetivo)
        {
            using (var dt = SQL.Q(BdItem.Regular, QUERY_ANO_MATRICULAS.FormatWith(idsAlunos.DefaultIfEmpty().ToCsv()),
                SQL.Parameter("anoLetivo", anoLetivo)))
            {
                // Reads the first cell of the single-row max() result, passing 0 as the fallback
                // value.
                return dt.FirstCell(0);
            }
        }
    }

}
