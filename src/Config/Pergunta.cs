/*
 * Describes one question of a questionnaire: how its answers are summarised (average, totals,
 * percentage), its order and category, who may fill it in, and its answer type with options or
 * ranges.
 */
using System.Collections.Generic;
using Caracterizacao.Helpers;

namespace Caracterizacao.Config
{
	public class Pergunta
	{
		public bool ComMedia { get; set; }
		public bool ComTotais { get; set; }
		public bool ComPercentagem { get; set; }
		public int Ordem { get; set; }
		public int OrdemDaCategoria { get; set; }
		public string Categoria { get; set; }
		public string Propriadade { get; set; }
		public string Legenda { get; set; }
		public bool OrdemByValue { get; set; }
		public bool CreatedByUser { get; set; }
		public bool Ativo { get; set; }
		public bool PodeSerPreenchidoPeloUtilizador { get; set; }
		public List<string> OrdemEmLista { get; set; }
		public Dictionary<string, string> Intervalo { get; set; }
		public List<string> Opcoes { get; set; }
		public TiposResposta TipoResposta { get; set; }
		public bool ParaAgregacao { get; set; }
		/// <summary>
		/// Marks the introductory question; ConfigService returns TextoEnquadramento only from the
		/// first one that is also Ativo.
		/// </summary>
		public bool IsEnquadramento { get; set; }
		public string TextoEnquadramento { get; set; }
	}
}
