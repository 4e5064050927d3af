/*
 * Looks up curriculum facts in the secondary database for a batch of enrolment IDs. It finds the
 * option-group disciplines of each enrolment, the students taking Portuguese as a non-native
 * language, and the enrolments marked 'Ensino articulado'. Each method splices the IDs into an IN
 * list and runs one or two queries. The results come back as a map or an ID set, which
 * MatriculasProfijLoader.Fetch tests row by row.
 */
namespace Caracterizacao.Load
{
    using InovarMais.Core;
    using InovarMais.Core.Shared;
    using InovarMais.Core.Extensions;
    using InovarMais.Core.Extensions.Collections;
    using InovarMais.Core.Extensions.Data;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;

    internal class DisciplinasMatriculaLoader
    {
        /// <summary>
        /// Gives one row per option-group discipline line: enrolment, student, group ID and full
        /// discipline name. Lines with group 0, and enrolments whose situation is not 1 or 6, are
        /// left out.
        /// </summary>
        public const string FETCH_GRUPOS_OPCAO_DISCIPLINAR = @"select 
    PK_Matricula,
    FK_Aluno,
    FK_GrupoOpcaoDisciplinar,
    NomeExtenso
from M_Matricula 
    inner join M_LinhaMatricula on PK_Matricula = FK_Matricula  
    inner join M_OfertaTurno on FK_OfertaTurno = PK_OfertaTurno  
    inner join M_OfertaCurricular on FK_OfertaCurricular = PK_OfertaCurricular 
    inner join C_MatrizCurricular on FK_MatrizCurricular = PK_MatrizCurricular  
    inner join  M_Turma on M_Matricula.FK_Turma = PK_Turma 
    inner join  C_Disciplina on C_MatrizCurricular.FK_Disciplina = PK_Disciplina 
where FK_GrupoOpcaoDisciplinar <> 0 AND PK_Matricula in ({0}) and FK_SituacaoMatricula in(1,6)";

        /// <summary>
        /// Matches the discipline by its exact full name and returns student IDs, not enrolment
        /// IDs, so callers must test it against student IDs.
        /// </summary>
        public const string FETCH_PORTUGUES_LINGUA_NAO_MATERNA = @"select 
    FK_Aluno
from M_Matricula inner join M_LinhaMatricula on PK_Matricula = FK_Matricula  
    inner join M_OfertaTurno on FK_OfertaTurno = PK_OfertaTurno  
    inner join M_OfertaCurricular on FK_OfertaCurricular = PK_OfertaCurricular 
    inner join C_MatrizCurricular on FK_MatrizCurricular = PK_MatrizCurricular  
    inner join  M_Turma on M_Matricula.FK_Turma = PK_Turma 
    inner join  C_Disciplina on C_MatrizCurricular.FK_Disciplina = PK_Disciplina 
where NomeExtenso like 'Português Língua Não Materna'  and PK_Matricula in ({0}) ";

        public const string FETCH_ENSINO_ARTICULADO = @"select 
    FK_Matricula 
from  M_AdicaoCurriculoAluno 
where FK_Matricula in ({0})";

        public const string FETCH_ENSINO_ARTICULADO_MATRICULA = @"select 
    PK_Matricula 
from  M_Matricula 
where PK_Matricula in ({0}) and AlunoComEnsinoArticulado = 1 ";

        /// <summary>
        /// Groups the rows by enrolment ID into (discipline name, option group ID) pairs, so an
        /// enrolment with no qualifying line has no key. The list is written back after each add so
        /// that one taken as the Try default is kept.
        /// </summary>
        public static Dictionary<int, List<System.Tuple<string, int>>> HashGruposOpcaoDisciplinar(IEnumerable<int> lIDsMatricula)
        {
            var lista = new Dictionary<int, List<System.Tuple<string, int>>>();

            // An empty ID list would produce IN (), which SQL Server rejects, so a single 0 takes
            // its place.
            if (lIDsMatricula.Count() == 0)
            {

                lIDsMatricula = new List<int>() { 0 };
            }

            foreach (DataRow item in SQL.Q(BdItem.Secundario, FETCH_GRUPOS_OPCAO_DISCIPLINAR.FormatWith(string.Join(",", lIDsMatricula)), SQL.EmptyParam).Rows)
            {
                var lCurrent = lista.Try(item.Try("PK_Matricula", 0), new List<Tuple<string, int>>());
                lCurrent.Add(Tuple.Create(item.Try("NomeExtenso"), item.Try("FK_GrupoOpcaoDisciplinar", 0)));

                lista[item.Try("PK_Matricula", 0)] = lCurrent;
            }
            return lista;

        }

        public static IEnumerable<int> FetchAlunoPortuguesLinguaNaoMaterna(IEnumerable<int> lIDsMatricula)
        {
            if (lIDsMatricula.Count() == 0)
            {

                lIDsMatricula = new List<int>() { 0 };
            }

            var lDataTable = SQL.Q(BdItem.Secundario, FETCH_PORTUGUES_LINGUA_NAO_MATERNA.FormatWith(string.Join(",", lIDsMatricula)), SQL.EmptyParam);

            return lDataTable.Distinct("FK_ALuno");
        }

        public static IEnumerable<int> FetchEnsinoArticulado(IEnumerable<int> lIDsMatricula)
        {
            if (lIDsMatricula.Count() == 0)
            {

                lIDsMatricula = new List<int>() { 0 };
            }

            var lDataTable = SQL.Q(BdItem.Secundario, FETCH_ENSINO_ARTICULADO.FormatWith(string.Join(",", lIDsMatricula)), SQL.EmptyParam);

            var lListaResult = lDataTable.Distinct("FK_Matricula").ToList();

            // An enrolment counts if it has a curriculum-addition row or carries the
            // AlunoComEnsinoArticulado flag, so the two ID lists are merged.
            var lDataTableMatricula = SQL.Q(BdItem.Secundario, FETCH_ENSINO_ARTICULADO_MATRICULA.FormatWith(string.Join(",", lIDsMatricula)), SQL.EmptyParam);

            lListaResult.AddRange(lDataTableMatricula.Distinct("PK_Matricula"));

            // Distinct drops enrolments found by both queries. It is deferred, so every
            // enumeration, including each Contains call by a caller, re-runs it over the merged
            // list.
            return lListaResult.Distinct();
        }


    }
}
