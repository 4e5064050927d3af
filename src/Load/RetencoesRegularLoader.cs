/*
 * Rebuilds repetitions in the regular system by merging regular enrolments with school-path
 * records from the identification database, whose name is inserted into the queries.
 * HashHistoricoAno lists the levels per student for the given year and the three before it.
 * HashHistoricoGlobal counts repetitions as the extra records at the same level.
 * HashAnosHistoricoGlobal turns those counts into year labels through ListField and
 * Utils.GetAnosString. Enrolments with the PIEF or NEE flag set, with FK_SituacaoDaMatricula 7, or
 * at level 4 or below are left out.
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

namespace Caracterizacao.Load
{
    public class RetencoesRegularLoader
    {

        /// <summary>
        /// isnull makes a missing flag count as 0, so an enrolment with null flags passes this
        /// condition.
        /// </summary>
        private const string MATRICULA_CONTA_COMO_RETENCAO =
            @"isnull(AlunoPIEF, 0) = 0 and isnull(AlunoComNEE, 0) = 0";
        /// <summary>
        /// {0} is the identification database name, {1} the school years and {2} the student ids;
        /// union drops a student, level and year row that appears in both sources.
        /// </summary>
        public const string FETCH_HISTORICO_ANO_COM_PERCURSO = @"
(SELECT Pk_IdentAluno as FK_Aluno, FK_AnoEscolar as FK_Nivel,  AnoLectivo
		FROM {0}.dbo.D_PercursoEscolarAluno	
		join {0}.dbo.I_IdentAluno on Pk_IdentAluno = FK_Aluno
		where AnoLectivo in ({1}) and FK_Aluno in ({2}))
union
(SELECT FK_Aluno , FK_Nivel ,  AnoLectivo 
		FROM  M_Matricula  
		join M_Turma on FK_Turma = PK_Turma 
		where FK_nivel > 4 and AnoLectivo in ({1}) and FK_Aluno in ({2})  and FK_SituacaoDaMatricula <> 7 and isnull(AlunoPIEF, 0) = 0 and isnull(AlunoComNEE, 0) = 0)";
        /// <summary>
        /// Groups the merged rows by student and level, keeps only levels seen more than once, and
        /// reports one less than the count as Total; level 7 in three school years gives Total 2.
        /// </summary>
        public const string FETCH_HISTORICO_GLOBAL = @"
select  
    count(FK_Nivel) - 1 Total , 
    FK_Aluno , 
    fk_nivel   from 
((select 
 
    FK_Aluno , 
    fk_nivel  ,
	AnoLectivo      
from M_Matricula 
join M_Turma on pk_turma = fk_turma 
where FK_Aluno in ({1}) and FK_SituacaoDaMatricula <> 7 and fk_nivel > 4 and isnull(AlunoPIEF, 0) = 0 and isnull(AlunoComNEE, 0) = 0
union
SELECT 
    Pk_IdentAluno as FK_Aluno,
    FK_AnoEscolar as FK_Nivel,
	AnoLectivo  
		FROM {0}.dbo.D_PercursoEscolarAluno	
		join {0}.dbo.I_IdentAluno on Pk_IdentAluno = FK_Aluno
where FK_Aluno in ({1}) and FK_AnoEscolar > 4 

)) as mergedtable
group by FK_Aluno ,fk_nivel 
having count(FK_Nivel)  > 1
order by FK_Aluno";

        public static Dictionary<int, List<int>> HashHistoricoAno(IEnumerable<int> lIDsAlunos, int anoLetivo)
        {
            var result = new Dictionary<int, List<int>>();
            if (lIDsAlunos.Count() == 0)
            {
                return result;
            }

            // Covers a four-year window; for 2020 the years are 2020, 2019, 2018 and 2017.
            var anosFiltro = new[] {anoLetivo, anoLetivo - 1, anoLetivo - 2, anoLetivo - 3};


            // GetBdName supplies the database name so the query can use three-part names across
            // databases on one connection.
            using (var primeiroProcessoEmTodosOsAnosDoAluno = SQL.Q(BdItem.Regular, FETCH_HISTORICO_ANO_COM_PERCURSO.FormatWith(SQL.GetBdName(BdItem.Ident), string.Join(",", anosFiltro), string.Join(",", lIDsAlunos)), SQL.EmptyParam))
            {
                foreach (DataRow dr in primeiroProcessoEmTodosOsAnosDoAluno.Rows)
                {
                    var lAnos = result.Try(dr.Try("FK_Aluno", 0), new List<int>());
                    // Levels are appended in row order, so a level recorded in several years
                    // appears several times.
                    lAnos.Add(dr.Try("FK_Nivel", 0));
                    result[dr.Try("FK_Aluno", 0)] = lAnos;
                }
            }

            return result;
        }

        public static Dictionary<int, int> HashHistoricoGlobal(IEnumerable<int> lIDsAlunos)
        {
            // Hash a guardar a qnt de retenecoes por aluno/Id
            var result = new Dictionary<int, int>();
            if (lIDsAlunos.Count() == 0)
            {
                return result;
            }

            // Query corrida uma unica vez
            var q = FETCH_HISTORICO_GLOBAL.FormatWith(SQL.GetBdName(BdItem.Ident), string.Join(",", lIDsAlunos));
            using (var dtQueryCorrida = SQL.Q(BdItem.Regular, q, SQL.EmptyParam))
            {
                // Every requested id gets a key, and a student with no rows gets 0 because Sum
                // over no rows is 0; Totals of 1 and 2 at two levels give 3.
                foreach (int i in lIDsAlunos)
                {
                    result[i] =
                        dtQueryCorrida.Select("FK_Aluno = {0}".FormatWith(i))
                                      .Sum(
                                          x =>
                                          x.Try("Total", 0));
                }
                return result;
            }
        }


        public static Dictionary<int, List<string>> HashAnosHistoricoGlobal(IEnumerable<int> lIDsAlunos)
        {
            var result = new Dictionary<int, List<string>>();
            // This method alone returns an empty result when the regular database cannot be
            // reached.
            if (!SQL.CanConnectTo(BdItem.Regular))
            {
                return result;
            }
            if (lIDsAlunos.Count() == 0)
            {
                return result;
            }

            // Query corrida uma unica vez
            var q = FETCH_HISTORICO_GLOBAL.FormatWith(SQL.GetBdName(BdItem.Ident), string.Join(",", lIDsAlunos));

            using (var dtQueryCorrida = SQL.Q(BdItem.Regular, q, SQL.EmptyParam))
            {
                foreach (int i in lIDsAlunos)
                {
                    var rows = dtQueryCorrida.Select("FK_Aluno = {0}".FormatWith(i));
                    if (rows.Count() == 0)
                    {
                        result[i] = new List<string>();
                        continue;
                    }
                    // Each level is passed as many times as it was repeated before being turned
                    // into labels.
                    result[i] = Utils.GetAnosString(ListField(rows, "fk_nivel", "Total"));
                }
                return result;
            }

        }

        /// <summary>
        /// Expands each row into its key repeated value times and skips rows whose key is 0; rows
        /// (5,1) and (8,2) give [5, 8, 8], and a value of 0 or less adds nothing.
        /// </summary>
        public static List<int> ListField(DataRow[] dt, string fieldKey, string fieldValue)
        {
            var result = new List<int>();
            foreach (DataRow r in dt)
            {
                var field = r.Try(fieldKey, 0);
                if (field != 0)
                {
                    var valueField = r.Try(fieldValue, 0);
                    for (var i = 0; i < valueField; i++)
                    {
                        result.Add(field);
                    }
                }
            }
            return result;
        }
    }
}
