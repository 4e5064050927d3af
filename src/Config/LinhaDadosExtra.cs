/*
 * One answer row for a question, in which only Propriadade and Resposta are serialized. The order,
 * category, caption, options, answer type, active and edit fields carry IgnoreDataMember, so a
 * loaded row holds just the property name and its answer.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Caracterizacao.Helpers;

namespace Caracterizacao.Config
{
	public class LinhaDadosExtra
	{
		[IgnoreDataMember]
		public int Ordem { get; set; }

		[IgnoreDataMember]
		public int OrdemCategoria { get; set; }

		[IgnoreDataMember]
		public string Categoria { get; set; }

		[IgnoreDataMember]
		public string Legenda { get; set; }

		[IgnoreDataMember]
		public List<string> OpcoesRespostas { get; set; }

		[IgnoreDataMember]
		public TiposResposta TipoResposta { get;set; }

		public string Propriadade { get; set; }

		public string Resposta { get; set; }

		[IgnoreDataMember]
		public bool Ativo { get; set; }

		[IgnoreDataMember]
		public bool ToEdit { get; set; }
	}
}
