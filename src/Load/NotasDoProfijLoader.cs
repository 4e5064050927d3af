/*
 * Reads failing results for a set of students in one school year. DaNegativasBasico counts, per
 * student, the final scores below 3 that ExamesService returns for each enrolment.
 * DaDisciplinasComNegativasBasico collects the names of curricular subjects and modules whose
 * Nota3PPositiva flag is not 1, turning module ids into UFCD text through HashModulosUFCD. Both
 * methods first turn student ids into that year's enrolments with the same query. An empty id set
 * goes into an IN list as a lone 0, which matches no row.
 */
using System.Collections.Generic;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Extensions.Collections;
using InovarMais.Core.Extensions;
using System.Linq;
using System;
using InovarServices.EnsinoBasico;
using System.Data;
using InovarMais.Core.Shared;
using Caracterizacao.Helpers;

namespace Caracterizacao.Load
{
    class NotasDoProfijLoader
    {
        /// <summary>
        /// {0} takes a CSV of student ids. The query yields the highest fk_ano among their
        /// enrolments in the given year.
        /// </summary>
        public const string QUERY_ANO_MATRICULAS = @"select max(fk_ano)
    from M_Matricula 
    inner join m_turma 
    on pk_turma = fk_turma 
 where fk_aluno in ({0}) and anoLectivo = @anoLetivo";

        /// <summary>
        /// Maps module id to UFCD text from Cursos_UFCD. An empty input returns an empty dictionary
        /// without running a query. A repeated id in the result keeps the last value read.
        /// </summary>
        private static Dictionary<int,string> HashModulosUFCD(IEnumerable<int> idsModulos)
        {
            var dicModulos = new Dictionary<int, string>();
            if (idsModulos.Count() == 0)
            { //evitar fazer a query
                return dicModulos;
            }

            string query = "SELECT PK_Curso_UFCD ,UFCD   FROM Cursos_UFCD WHERE PK_Curso_UFCD IN ({0})"
                .FormatWith(idsModulos.ToCsv());

            using (DataTable dados = SQL.Q(BdItem.LAB_RELATORIOS, query))
            {

                foreach (DataRow row in dados.Rows)
                {
                   
                    dicModulos[row.Try("PK_Curso_UFCD", 0)] = row.Try("UFCD", "");
                }
            }



            return dicModulos;
        }

       

        /// <summary>
        /// Returns one count per student. If a student has several enrolments in the year, the last
        /// row processed overwrites the earlier counts.
        /// </summary>
        public static Dictionary<int, int> DaNegativasBasico(IEnumerable<int> idsAlunos, int anoLetivo)
        {
            var negativasPorAluno = new Dictionary<int, int>();

            ExamesService s = new ExamesService();

            //obter id matriculas e id alunos
            string queryMatriculas = @"select pk_matricula , fk_aluno  from m_matricula 
            join m_turma  on fk_turma = pk_turma
            where fk_aluno in ({0}) and anoLectivo = @anoLetivo".FormatWith(idsAlunos.DefaultIfEmpty().ToCsv());


            using (DataTable matriculas = SQL.Q(BdItem.INOVAR_ESTADO, queryMatriculas,SQL.Parameter("anoLetivo", anoLetivo)))
            {


                foreach (DataRow row in matriculas.Rows)
                {
                    int idAluno = row.Try("fk_aluno", 0);
                    int idMatricula = row.Try("pk_matricula", 0);

                    // Non-numeric grades are ignored. For example, final scores "2", "3", "1" and
                    // "NA" give a count of 2.
                    negativasPorAluno[idAluno] = s.GetFinalScore(idMatricula)
                        .Where(x => x.NotaFinal.IsNumeric() && double.Parse(x.NotaFinal) < 3).Count();
               

                }

            }

            return negativasPorAluno;
        }

        /// <summary>
        /// Every student in idsAlunos gets a list, even one with no failures. Subject names come
        /// first, then module names.
        /// </summary>
        public static Dictionary<int, List<string>> DaDisciplinasComNegativasBasico(IEnumerable<int> idsAlunos,
            int anoLetivo)
        {
            var disciplinasComNegativas = new Dictionary<int, List<string>>();

            //obter id matriculas e id alunos
            string queryMatriculas = @"select pk_matricula , fk_aluno  from m_matricula 
            join m_turma  on fk_turma = pk_turma
            where fk_aluno in ({0}) and anoLectivo = @anoLetivo".FormatWith(idsAlunos.DefaultIfEmpty().ToCsv());


            // Distinct enrolment ids feed the IN clauses of both grade queries below.
            var idsMatriculas = SQL.Q(BdItem.INOVAR_ESTADO, queryMatriculas, SQL.Parameter("anoLetivo", anoLetivo))
                .Distinct("pk_matricula");

            string queryDisciplinasCurriculares = @"SELECT distinct  nomeextenso , fk_aluno
            FROM M_LinhaMatriculaNotas
            JOIN M_LinhaMatricula ON  PK_LinhaMatricula	= FK_LinhaMatricula	
            JOIN M_Matricula ON PK_Matricula	= fk_matricula
            JOIN M_ofertaTurno ON fk_ofertaTurno = pk_ofertaTurno
            JOIN M_OfertaCurricular ON pk_ofertaCurricular = fk_ofertacurricular
            JOIN C_matrizCurricular ON pk_matrizcurricular = fk_matrizCurricular
            JOIN C_Disciplina ON pk_disciplina = fk_disciplina
            WHERE Nota3PPositiva <> 1 AND PK_Matricula IN ({0})".FormatWith(idsMatriculas.DefaultIfEmpty().ToCsv());

            var queryDisciplinasModulares = @"SELECT distinct  fk_modulo , fk_aluno
            FROM M_LinhaMatriculaNotasModulo
            JOIN M_LinhaMatriculaModulo lm ON  PK_LinhaMatriculaModulo	= FK_LinhaMatriculaModulo
            JOIN M_Matricula ON PK_Matricula	= fk_matricula
            JOIN M_ofertaTurnoModulo ON fk_ofertaTurnoModulo = pk_ofertaTurnoModulo
            JOIN M_OfertaModular ON pk_ofertaModular = fk_ofertaModular
            JOIN C_matrizModular ON pk_matrizModular = fk_matrizModular
            WHERE Nota3PPositiva <> 1 AND PK_Matricula IN ({0})".FormatWith(idsMatriculas.DefaultIfEmpty().ToCsv());


            // Disciplinas.
            using (DataTable dadosCurriculares = SQL.Q(BdItem.INOVAR_ESTADO, queryDisciplinasCurriculares))
            {
                // This loop creates each student's list. The module loop below indexes
                // disciplinasComNegativas[id] directly, so this loop must run first or that lookup
                // throws.
                foreach (var id in idsAlunos)
                {
                    disciplinasComNegativas[id] = new List<string>();

                    foreach (DataRow row in dadosCurriculares.Select(" fk_aluno = {0}".FormatWith(id)))
                    {
                        string disciplina = row.Try<string>("nomeextenso", "");
                        disciplinasComNegativas[id].Add(disciplina);
                    }
                }
            }


            // Módulos.
            using (DataTable dadosModulares = SQL.Q(BdItem.INOVAR_ESTADO, queryDisciplinasModulares))
            {
                // All module names are resolved in one batch from the distinct module ids.
                var mHash = HashModulosUFCD(dadosModulares.Distinct("fk_modulo"));

                foreach (var id in idsAlunos)
                {

                    foreach (DataRow row in dadosModulares.Select(" fk_aluno = {0}".FormatWith(id)))
                    {
                        int idModulo = row.Try("fk_modulo", 0);
                        var nomeModulo = mHash.Try(idModulo, "");
                        // A module id missing from the UFCD table adds an empty string to the
                        // list.
                        disciplinasComNegativas[id].Add(nomeModulo);
                    }
                }
            }
            return disciplinasComNegativas;
        }

        /// <summary>
        /// Returns the first cell of QUERY_ANO_MATRICULAS, the highest year id among these
        /// students' enrolments in anoLetivo.
        /// </summary>
        private static int DaAnoAlunos(IEnumerable<int> idsAlunos,int anoLetivo)
        {
            return SQL.Q(BdItem.INOVAR_ESTADO, QUERY_ANO_MATRICULAS.FormatWith(idsAlunos.DefaultIfEmpty().ToCsv()),SQL.Parameter("anoLetivo",anoLetivo)).FirstCell<int>(0);
        }
    }
}
