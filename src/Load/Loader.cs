/*
 * Registers five connection strings in the shared SQL class, which every loader then reads by
 * BdItem, so a Loader must be constructed before any loader query runs. GetCaracterizacaoTurma
 * picks the enrolment loader for the teaching type and turns each returned row into a
 * CaraterizacaoAluno. Each result holds the row's identification fields, the extra questionnaire
 * answers from DadosExtraService and the process number. Columns prefixed LOAD_HELPER_ are
 * excluded from the identification fields, but the process number is read from
 * LOAD_HELPER_Processo.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Caracterizacao.Config;
using Caracterizacao.ObjectPersister;
using Caracterizacao.ViewLogic;
using InovarMais.Core;
using InovarMais.Core.Extensions;
using InovarMais.Core.Extensions.Collections;
using InovarMais.Core.Extensions.Data;
using InovarMais.Core.Shared;
using Caracterizacao.Helpers;

namespace Caracterizacao.Load
{
    public class Loader
    {
        /// <summary>
        /// The connection strings are stored per BdItem in shared state, so constructing another
        /// Loader replaces them for every loader.
        /// </summary>
        public Loader(string cnnIdent, string cnnMisi, string cnnRegular, string cnnProfissional, string cnnRecorrente)
        {
            SQL.SetConnectionString(BdItem.Ident, cnnIdent);
            SQL.SetConnectionString(BdItem.Misi, cnnMisi);
            SQL.SetConnectionString(BdItem.Regular, cnnRegular);
            SQL.SetConnectionString(BdItem.Profissional, cnnProfissional);
            SQL.SetConnectionString(BdItem.Recorrente, cnnRecorrente);
        }

        public IEnumerable<CaraterizacaoAluno> GetCaracterizacaoTurma(IEnumerable<int> processos, int anoLetivo,
                                                                          TipoDeEnsino tipoDeEnsino, string idQuestionario)
        {
            // Passes 0 as the class id.
            return GetCaracterizacaoTurma(processos, anoLetivo, tipoDeEnsino, idQuestionario, 0);
        }

        public IEnumerable<CaraterizacaoAluno> GetCaracterizacaoTurma(IEnumerable<int> processos, int anoLetivo,
                                                                        TipoDeEnsino tipoDeEnsino, string idQuestionario, int idTurma)
        {
            var lResposta = new List<CaraterizacaoAluno>();
            // Procura os registos na loader dependendo da caracterizacao
            var matriculas = 
                tipoDeEnsino == TipoDeEnsino.Profissional ?  MatriculasProfissionalLoader.Fetch(processos, anoLetivo, idTurma)
                : tipoDeEnsino == TipoDeEnsino.Profij ?
                    MatriculasProfijLoader.Fetch(processos, anoLetivo) :
                tipoDeEnsino == TipoDeEnsino.Recorrente ?
                MatriculasRecorrenteLoader.Fetch(processos, anoLetivo, idTurma) :
                MatriculasRegularLoader. Fetch(processos, anoLetivo, idTurma);



			
			// The column list is built once from the table and reused for every row.
			var lColumns = new List<string>();
			//Percorrer os campos da matricula, menos os que tem LOAD_HELPER 
			foreach (string column in matriculas.ColumnNames().Where(x => !x.StartsWith("LOAD_HELPER_"))) {
				lColumns.Add(column);
			}

            foreach (DataRow dr in matriculas.Rows)
            {
                // A missing process column yields "", which is still passed to GetExtras and
                // stored on the result.
                lResposta.Add(new CaraterizacaoAluno(IdentificacaoToDictionary(dr, lColumns), 
                 ExtrasToDictionary(DadosExtraService.GetExtras(dr.Try("LOAD_HELPER_Processo", ""), anoLetivo, 
                            idQuestionario)), dr.Try("LOAD_HELPER_Processo", "")));
            }
            return lResposta;
        }

        /// <summary>
        /// Every listed column gets a key, with the value read through Try.
        /// </summary>
        private Dictionary<string, string> IdentificacaoToDictionary(DataRow dr, List<string> lColumns)
        {
            var result = new Dictionary<string, string>();
            foreach (var column in lColumns)
            {
                result[column] = dr.Try(column);
            }
            return result;
        }

        private Dictionary<string, string> ExtrasToDictionary(List<LinhaDadosExtra> l)
        {
            // Passar a lista de extras para um hash
            var result = new Dictionary<string, string>();
            // Null entries are skipped, and a repeated Propriadade keeps the last answer.
            foreach (var item in l.Where(x => x != null))
            {
                result[item.Propriadade] = item.Resposta;
            }
            return result;
        }
    }
}
