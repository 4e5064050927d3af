/*
 * Example: runs the library's jobs on a small school kept in the stand-in SQLite databases
 * (stubs/), from an old flat question list migrated into a questionnaire, through a student's
 * answers, to the class characterization of each teaching type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Caracterizacao.Config;
using Caracterizacao.Helpers;
using Caracterizacao.ObjectPersister;
using Caracterizacao.ViewLogic;
using InovarMais.Core.Extensions.Collections;
using InovarMais.Core.Shared;
using ServiceStack.Text;
using Stubs;

public static class Program
{
    /// <summary>
    /// The current school year; the old question list is stored under Ano - 1, so with 2025 it goes
    /// in under the key Caraterizacao#2024.
    /// </summary>
    public const int Ano = 2025;

    static void Main()
    {
        // The result is indexed by BdItem further down to give CaraterizacaoTurma one connection
        // per database.
        var cnn = StandInDatabase.Create(Path.Combine(Path.GetTempPath(), "caracterizacao-example"));
        // Fills the databases with the students, classes and grades that the rest of Main reads.
        Seed();

        // A question list that an older installation stored before questionnaires existed: the
        // first ConfigService copies it into the new store, and the migrations order it and wrap it.
        StandInDatabase.Insert(BdItem.Saga, "_ModelPressistence", "Caraterizacao#" + (Ano - 1), JsonSerializer.SerializeToString(new List<Pergunta>
        {
            new Pergunta { Categoria = "Saúde", Propriadade = "Medicação", Legenda = "Medicação", Ativo = true, Opcoes = new List<string> { "Sim", "Não" } },
            new Pergunta { Categoria = "Saúde", Propriadade = "Alergias", Legenda = "Alergias", Ativo = true, PodeSerPreenchidoPeloUtilizador = true },
        }));
        var antigo = new ConfigService(Ano - 1).GetQuestionarioOuModelo(null);
        // A question whose Propriadade is null prints as (enquadramento), and each entry shows its
        // OrdemDaCategoria and Ordem joined by a dot.
        Console.WriteLine($"{Ano - 1}: migrated into \"{antigo.Nome}\" with " +
            string.Join(", ", antigo.Perguntas.Select(p => $"{p.Propriadade ?? "(enquadramento)"} #{p.OrdemDaCategoria}.{p.Ordem}")));

        var config = new ConfigService(Ano);
        // The questionnaire with ID "0" for the current year; its ID is passed to every later call
        // in Main that reads or saves answers or builds a class report.
        var questionario = config.GetQuestionarioOuModelo("0");
        Console.WriteLine($"{Ano}: \"{questionario.Nome}\", {config.GetConfig().Count} questionnaire(s), " +
            $"{config.GetQuestions(questionario.ID).Count} questions for students");

        // The school turns on the framing text and adds a question of its own.
        var enquadramento = questionario.Perguntas.First(p => p.IsEnquadramento);
        enquadramento.Ativo = true;
        enquadramento.TextoEnquadramento = "Este questionário ajuda a conhecer a turma.";
        // Its Propriadade, Transporte, is the name used by Responde and by the 1002 answers below,
        // and its Legenda is one of the legendas that the class report prints.
        questionario.Perguntas.Add(new Pergunta
        {
            Categoria = "Dados dos Alunos", OrdemDaCategoria = 1, Ordem = 40, Propriadade = "Transporte", Legenda = "Como vens para a escola?",
            CreatedByUser = true, PodeSerPreenchidoPeloUtilizador = true, Ativo = true, ParaAgregacao = true,
            TipoResposta = TiposResposta.Opcoes, Opcoes = new List<string> { "A pé", "Autocarro", "Carro" },
        });
        // Saves the whole list from GetConfig. The edits above were made on questionario, so they
        // reach this list only if GetConfig hands back the same objects that
        // GetQuestionarioOuModelo returned.
        config.Save(config.GetConfig());
        // A new instance for the reads that follow, so they show what was saved and not only the
        // objects edited in memory.
        config = new ConfigService(Ano);
        Console.WriteLine("Framing text: " + DadosExtraService.GetTextoEnquadramento(Ano, questionario.ID));
        Console.WriteLine("Created by the school: " + string.Join(", ", config.GetUserProperties(questionario.ID).Select(p => p.Legenda)));
        Console.WriteLine("Years configured: " + string.Join(", ", ConfigService.GetAvailableYears().OrderBy(x => x)));
        Console.WriteLine("Enrolment properties: " + ConfigService.DaPropriadadesDefault().Count);

        // Student 1001 answers.
        Console.WriteLine("1001 may answer: " + DadosExtraService.AlunoPodeResponderQuestionario("1001", Ano));
        // One line per question for 1001. Responde needs a line for each property it sets,
        // including the school's Transporte, or First throws.
        var linhas = DadosExtraService.GetExtras("1001", Ano, questionario.ID);
        Responde(linhas, "Horas de descanso", "Entre 8 e 9 horas");
        Responde(linhas, "Transporte", "Autocarro");
        // A multi-choice answer is given as JSON array text, here holding two options.
        Responde(linhas, "Problemas de saúde", "[\"Alergia(s)\",\"Dificuldades visuais\"]");
        DadosExtraService.SaveExtrasAndSetSubmetido("1001", Ano, linhas);
        Console.WriteLine($"1001 answered: {DadosExtraService.QuestionarioRespondido("1001", Ano)}, may answer again: " +
            DadosExtraService.AlunoPodeResponderQuestionario("1001", Ano));
        DadosExtraService.TogglePodeSubmeterNovamente("1001", Ano);
        Console.WriteLine("After toggle, may answer again: " + DadosExtraService.AlunoPodeResponderQuestionario("1001", Ano));
        DadosExtraService.SetPodeSubmeterNovamente("1001", Ano, false);
        // Keeps the groups that have at least one answer other than the empty string. A null
        // Resposta also passes this test, because null != "" is true.
        foreach (var grupo in DadosExtraService.GetExtrasAgrupados("1001", Ano, questionario.ID).Where(g => g.Value.Any(l => l.Resposta != "")))
        {
            Console.WriteLine($"  {grupo.Key}: " + string.Join("; ", grupo.Value.Where(l => l.Resposta != "").Select(l => l.Propriadade + " = " + l.Resposta)));
        }
        Console.WriteLine("All lines with intervals: " + DadosExtraService.Get("1001", Ano, questionario.ID).Count);
        // 1002's lines are built by hand rather than taken from GetExtras, so only Horas de
        // descanso and Transporte are set. They are saved with SaveExtras rather than
        // SaveExtrasAndSetSubmetido.
        DadosExtraService.SaveExtras("1002", Ano, new List<LinhaDadosExtra> { new LinhaDadosExtra { Propriadade = "Horas de descanso", Resposta = "Mais do que 10 horas" },
            new LinhaDadosExtra { Propriadade = "Transporte", Resposta = "A pé" } });
        // Main never saves answers for 1003, so this runs the delete and the answered check on a
        // student with no stored answers.
        DadosExtraService.DeleteExtras("1003", Ano);
        Console.WriteLine("1003 after delete answered: " + DadosExtraService.QuestionarioRespondido("1003", Ano));

        // 11 and 14 are the D_NomeAnoEscolar keys that Seed gives to 7º and 10º.
        Console.WriteLine("School years 11, 14: " + string.Join(", ", Utils.GetAnosString(new[] { 11, 14 })));
        // 1001 and 2001 are process numbers, Ana Sousa's and Duarte Neves's in Seed.
        Console.WriteLine("Students: " + string.Join(", ", Utils.GetAlunos(new List<int> { 1001, 2001 }).Select(a => a.Key + " " + a.Value)));

        // The process numbers of each class in Seed: 1001–1003 share the Regular class 7º A, and
        // each other type has one student.
        var turmas = new Dictionary<TipoDeEnsino, int[]>
        {
            [TipoDeEnsino.Regular] = new[] { 1001, 1002, 1003 },
            [TipoDeEnsino.Profissional] = new[] { 2001 },
            [TipoDeEnsino.Recorrente] = new[] { 3001 },
            [TipoDeEnsino.Profij] = new[] { 4001 },
        };
        foreach (var turma in turmas)
        {
            // Built once per teaching type with the same connections, year and questionnaire; only
            // the student list and the type change between passes.
            var c = new CaraterizacaoTurma(cnn[BdItem.Ident], cnn[BdItem.Misi], cnn[BdItem.Regular], cnn[BdItem.Profissional],
                cnn[BdItem.Recorrente], turma.Value, Ano, turma.Key, questionario.ID);
            Console.WriteLine($"== {turma.Key}: {c.ListaPropriadades().Count()} properties");
            foreach (var processo in turma.Value)
            {
                var aluno = c.GetCaraterizacaoAluno(processo.ToString());
                // Try gives "" for any property missing from the student's dictionary, so a label
                // absent for one teaching type prints as empty instead of throwing.
                Console.WriteLine($"  {processo}: " + string.Join("; ", new[] { "Sexo", "Idade 15 Set", "Nº de retenções", "Ano de escolaridade das retenções",
                    "Nº de negativas no ano anterior", "Disciplinas com negativa (no secundário, CIF negativa) no ano anterior", "LE(I)", "Horas de descanso",
                    "Sit. Emprego da Mãe", "Sit. Emprego do Encarregado de Educação" }
                    .Select(p => p + " = " + aluno.Try(p, ""))));
            }
            // DefaultIfEmpty puts a single 0 into an empty list, so a class with no ages prints a
            // mean of 0.00 instead of Average throwing.
            Console.WriteLine("  Age: " + string.Join(", ", c.Conta("Idade 15 Set", new Dictionary<string, string> { ["10"] = "12", ["13"] = "15" }).Select(t => t.Item1 + ": " + t.Item2))
                + "; mean " + c.ListaValor("Idade 15 Set").DefaultIfEmpty().Average().ToString("0.00"));
            Console.WriteLine("  Sex: " + string.Join(", ", c.Conta("Sexo", new List<string> { "Masculino", "Feminino" }).Select(t => t.Item1 + ": " + t.Item2)));
            var legendas = new[] { "Género", "Nº de retenções", "Como vens para a escola?", "Problemas de saúde", "Parentesco" };
            foreach (var holder in c.GetLines())
            {
                // The line count is printed for every category, even when none of its lines pass
                // the filter below.
                Console.WriteLine($"  [{holder.Categoria}] {holder.ListaDeLinhas.Count} lines");
                // Only lines whose Legenda is in legendas and that have at least one positive
                // count are printed, and items with a count of 0 are left out of the printout.
                foreach (var line in holder.ListaDeLinhas.Where(l => legendas.Contains(l.Legenda) && l.Items.Any(i => i.Item2 > 0)))
                {
                    Console.WriteLine($"  [{holder.Categoria}] {line.Legenda}: " + string.Join(", ", line.Items.Where(i => i.Item2 > 0).Select(i => i.Item1 + " " + i.Item2)));
                }
            }
        }
    }

    static void Responde(List<LinhaDadosExtra> linhas, string propriadade, string resposta)
    {
        // First throws InvalidOperationException when no line has that Propriadade. The answer is
        // set on the line object itself, so the caller's list carries it to the save.
        linhas.First(l => l.Propriadade == propriadade).Resposta = resposta;
    }

    /// <summary>Students, guardians and lookups, and one class of each teaching type.</summary>
    public static void Seed()
    {
        var central = BdItem.Saga;
        var lookups = BdItem.LAB_RELATORIOS;
        var escola = BdItem.Regular;
        // The school-year names go into both the Saga and the Profissional databases under the
        // same keys: 11, 14 and 32.
        foreach (var bd in new[] { central, BdItem.Profissional })
        {
            StandInDatabase.Insert(bd, "D_NomeAnoEscolar", 11, "7º", "7º ano");
            StandInDatabase.Insert(bd, "D_NomeAnoEscolar", 14, "10º", "10º ano");
            StandInDatabase.Insert(bd, "D_NomeAnoEscolar", 32, "P1", "PROFIJ N 1");
        }
        StandInDatabase.Insert(lookups, "Nacionalidade_MISI", 1, "Portuguesa");
        StandInDatabase.Insert(lookups, "Nacionalidade_MISI", 2, "Brasileira");
        StandInDatabase.Insert(lookups, "Parentesco_MISI", 1, "Mãe");
        StandInDatabase.Insert(lookups, "SituacaoEmprego_MISI", 1, "Empregado");
        StandInDatabase.Insert(lookups, "FormacaoAcademica_MISI", 1, "Ensino secundário");
        StandInDatabase.Insert(central, "D_EncarregadoEducacao", 1, "1985-03-02", 1, 1, 1, 1);
        // id is the row key used by the enrolments below; processo is the number used elsewhere in
        // Main, so id 4 is 2001.
        var alunos = new (int id, int processo, string nome, string sexo, string nascimento)[]
        {
            (1, 1001, "Ana Sousa", "F", "2012-10-01"), (2, 1002, "Bruno Lima", "M", "2013-01-20"),
            (3, 1003, "Carla Reis", "F", "2011-05-05"), (4, 2001, "Duarte Neves", "M", "2009-02-14"),
            (5, 3001, "Eva Matos", "F", "1990-07-30"), (6, 4001, "Filipe Rocha", "M", "2008-11-11"),
        };
        foreach (var a in alunos)
        {
            // Bruno (id 2) is the only student given 2 in the first value after the two dates; the
            // others get 1.
            StandInDatabase.Insert(central, "I_IdentAluno", a.id, a.processo, a.nome, a.sexo, a.nascimento, "1980-01-01", "1982-01-01",
                a.id == 2 ? 2 : 1, 1, 1, 1, 1, 1, 1);
        }

        // Regular: class 7º A this year; Carla was in 7º last year too and failed Mathematics.
        StandInDatabase.Insert(escola, "M_Turma", 1, Ano, 11);
        // Class 2 has the same school year, 11, but is in Ano - 1 (2024 here), and it holds only
        // Carla's earlier enrolment.
        StandInDatabase.Insert(escola, "M_Turma", 2, Ano - 1, 11);
        // Class 3 is this year's PROFIJ class, school year 32.
        StandInDatabase.Insert(escola, "M_Turma", 3, Ano, 32);
        // Subjects 1 and 2 are each linked through curriculum, offer and shift rows keyed 1 and 2
        // in turn. This is the chain that GetFinalScore joins to get from a grade line to its
        // subject.
        StandInDatabase.Insert(escola, "C_Disciplina", 1, "Matemática");
        StandInDatabase.Insert(escola, "C_Disciplina", 2, "Inglês");
        StandInDatabase.Insert(escola, "C_MatrizCurricular", 1, 1, 0);
        StandInDatabase.Insert(escola, "C_MatrizCurricular", 2, 2, 21);
        StandInDatabase.Insert(escola, "M_OfertaCurricular", 1, 1);
        StandInDatabase.Insert(escola, "M_OfertaCurricular", 2, 2);
        StandInDatabase.Insert(escola, "M_OfertaTurno", 1, 1);
        StandInDatabase.Insert(escola, "M_OfertaTurno", 2, 2);
        for (int i = 1; i <= 3; i++)
        {
            // Enrolment i puts student id i in class 1. The tenth value is 1 only for i == 2, and
            // the last is i % 2, so it is 1 for i = 1 and i = 3.
            StandInDatabase.Insert(escola, "M_Matricula", i, 1, i, 11, 1, 1, "A", 0, 0, i == 2 ? 1 : 0, 1, i % 2);
            // Enrolment lines are keyed 10, 20 and 30, one for each enrolment.
            StandInDatabase.Insert(escola, "M_LinhaMatricula", 10 * i, i, 2, 1);
        }
        // Enrolment 4 is Carla (id 3) in last year's class 2.
        StandInDatabase.Insert(escola, "M_Matricula", 4, 2, 3, 11, 1, 1, "A", 0, 0, 0, 1, 1);
        StandInDatabase.Insert(escola, "M_LinhaMatricula", 40, 4, 1, 1);
        StandInDatabase.Insert(escola, "M_LinhaMatriculaNotas", 1, 40, 3, "2", 0);
        // Enrolment 5 puts Filipe (id 6) in this year's PROFIJ class 3.
        StandInDatabase.Insert(escola, "M_Matricula", 5, 3, 6, 32, 1, 1, "B", 0, 0, 0, 0, 0);

        // Profij: last year Filipe failed Mathematics but not English, and one of his two modules.
        StandInDatabase.Insert(escola, "M_Turma", 6, Ano - 1, 32);
        // Enrolment 8 is Filipe in class 6, last year's PROFIJ class.
        StandInDatabase.Insert(escola, "M_Matricula", 8, 6, 6, 32, 1, 1, "B", 0, 0, 0, 0, 0);
        StandInDatabase.Insert(escola, "M_LinhaMatricula", 80, 8, 1, 1);
        StandInDatabase.Insert(escola, "M_LinhaMatricula", 81, 8, 2, 1);
        StandInDatabase.Insert(escola, "M_LinhaMatriculaNotas", 8, 80, 3, "2", 0);
        StandInDatabase.Insert(escola, "M_LinhaMatriculaNotas", 9, 81, 3, "4", 1);
        // Module 1 has positiva 0 and module 2 has positiva 1. Each module's UFCD key is 76 +
        // modulo, so key 77 names Higiene e segurança and key 78 names Comunicação oral.
        foreach (var (modulo, positiva, ufcd) in new[] { (1, 0, "Higiene e segurança"), (2, 1, "Comunicação oral") })
        {
            StandInDatabase.Insert(escola, "M_LinhaMatriculaModulo", modulo, 8, modulo);
            StandInDatabase.Insert(escola, "M_LinhaMatriculaNotasModulo", modulo, positiva);
            StandInDatabase.Insert(escola, "M_OfertaTurnoModulo", modulo, modulo);
            StandInDatabase.Insert(escola, "M_OfertaModular", modulo, modulo);
            StandInDatabase.Insert(escola, "C_MatrizModular", modulo, 76 + modulo);
            StandInDatabase.Insert(lookups, "Cursos_UFCD", 76 + modulo, ufcd);
        }

        // Vocational: 10º year class; recurrent: 10º year adult class. Both have an unemployed guardian.
        StandInDatabase.Insert(lookups, "SituacaoEmprego_MISI", 2, "Desempregado");
        foreach (var bd in new[] { BdItem.Profissional, BdItem.ENSINO_REGULAR })
        {
            // Guardian 2 goes to the Profissional database on the vocational pass and to Saga on
            // the other, so Saga ends up with guardians 1 and 2.
            StandInDatabase.Insert(bd == BdItem.Profissional ? bd : central, "D_EncarregadoEducacao", 2, "1970-06-15", 1, 1, 2, 1);
            // Student id 4 is Duarte (2001) and id 5 is Eva (3001).
            var aluno = bd == BdItem.Profissional ? 4 : 5;
            // Key 1 is reused for the class, offer and enrolment rows in each of these databases,
            // as it was in the Regular one.
            StandInDatabase.Insert(bd, "M_Turma", 1, Ano, 14);
            StandInDatabase.Insert(bd, "M_OfertaCurricular", 1, 1, 1);
            StandInDatabase.Insert(bd, "M_OfertaTurno", 1, 1);
            StandInDatabase.Insert(bd, "M_Matricula", 1, aluno, 2, "<S/D>", 0, 0, 1, 1);
            StandInDatabase.Insert(bd, "M_LinhaMatricula", 11, 1, 1, 1);
        }

        // Duarte repeated the vocational 10º year last year.
        var profissional = BdItem.Profissional;
        // Class 2 in Profissional is school year 14 again, but in Ano - 1.
        StandInDatabase.Insert(profissional, "M_Turma", 2, Ano - 1, 14);
        StandInDatabase.Insert(profissional, "M_OfertaCurricular", 2, 2, 1);
        StandInDatabase.Insert(profissional, "M_OfertaTurno", 2, 2);
        // Enrolment 2 is Duarte's (id 4). It differs from this year's enrolment only in the sixth
        // value: 1 instead of 0.
        StandInDatabase.Insert(profissional, "M_Matricula", 2, 4, 2, "<S/D>", 0, 1, 1, 1);
        StandInDatabase.Insert(profissional, "M_LinhaMatricula", 12, 2, 2, 1);
    }
}
