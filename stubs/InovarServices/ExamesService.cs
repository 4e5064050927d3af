/*
 * Stand-in for the maker's services library: the basic-education exam service, reduced to the
 * final scores of one enrolment, read from the Regular database's grade lines.
 */
using System.Collections.Generic;
using System.Data;
using InovarMais.Core;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;

namespace InovarServices.EnsinoBasico
{
    public class NotaFinalDisciplina
    {
        public int PK_Disciplina { get; set; }
        public string NotaFinal { get; set; }
    }

    public class ExamesService
    {
        /// <summary>One score per subject of the enrolment: the grade of its latest period.</summary>
        public List<NotaFinalDisciplina> GetFinalScore(int idMatricula)
        {
            var result = new Dictionary<int, NotaFinalDisciplina>();
            var table = SQL.Q(BdItem.Regular, @"select FK_Disciplina, Nota
                from m_linhamatricula
                inner join m_linhamatriculanotas on pk_linhamatricula = fk_linhamatricula
                inner join M_OfertaTurno on PK_OfertaTurno = FK_OfertaTurno
                inner join M_OfertaCurricular on PK_OfertaCurricular = FK_OfertaCurricular
                inner join C_MatrizCurricular on PK_MatrizCurricular = FK_MatrizCurricular
                where fk_matricula = @idMatricula order by FK_Periodo", SQL.Parameter("idMatricula", idMatricula));
            foreach (DataRow row in table.Rows)
            {
                var idDisciplina = row.Try("FK_Disciplina", 0);
                result[idDisciplina] = new NotaFinalDisciplina { PK_Disciplina = idDisciplina, NotaFinal = row.Try("Nota") };
            }
            return new List<NotaFinalDisciplina>(result.Values);
        }
    }
}
