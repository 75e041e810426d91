using FluentValidation;
using SyteVel.Client.ServicesConnection;

namespace SyteVel.Services.Domain.Validations
{
    public class ServiceValidator : AbstractValidator<Service>
    {
        public ServiceValidator()
        {
            // Rule sets are named after the ApplyTo values and the actions WindowServiceRepository validates.
            RuleSet(Enums.ApplyTo.Post.ToString(), () =>
            {
                RuleFor(x => x.Id).Empty().WithMessage("O registro está preenchido, não será possível adicionar um novo registro!");
                ValidateFields();
            });

            RuleSet(Enums.ApplyTo.Put.ToString(), () =>
            {
                ValidateId("atualizar o registro");
                ValidateFields();
            });

            RuleSet(Enums.ApplyTo.Delete.ToString(), () => ValidateId("deletar o registro"));

            RuleSet("install", () =>
            {
                ValidateId("instalar o serviço");
                RuleFor(x => x.AppName).NotEmpty().WithMessage("É necessário informar a aplicação do serviço");
                RuleFor(x => x.AppVersion).NotEmpty().WithMessage("É necessário informar a versão da aplicação");
                RuleFor(x => x.AppService).NotEmpty().WithMessage("É necessário informar o serviço da aplicação");
                RuleFor(x => x).Must(x => !IsInstalled(x)).WithName("Serviço instalado").WithMessage("O serviço já está instalado!");
            });

            RuleSet("uninstall", () => ValidateInstalled("desinstalar o serviço"));
            RuleSet("initiate", () => ValidateInstalled("iniciar o serviço"));
            RuleSet("stop", () => ValidateInstalled("parar o serviço"));
            RuleSet("updateVersion", () => ValidateId("atualizar a versão"));
        }

        private void ValidateId(string acao)
        {
            RuleFor(x => x.Id).NotEmpty().WithMessage($"É necessário informar o ID para {acao}!");
        }

        private void ValidateInstalled(string acao)
        {
            ValidateId(acao);
            RuleFor(x => x).Must(IsInstalled).WithName("Serviço não instalado").WithMessage("O serviço não está instalado!");
        }

        private static bool IsInstalled(Service x) =>
            !string.IsNullOrEmpty(x.Id) && WindowServiceHelper.IsServiceInstalled($"{WindowServiceHelper.ServiceNamePrefix}_{x.Id}");

        private void ValidateFields()
        {
            RuleFor(x => x.Name).NotEmpty().WithMessage("É necessário informar o nome do serviço.");
            RuleFor(x => x.ServiceConnectionId).NotEmpty().WithMessage("É necessário informar a conexão do serviço");
        }
    }
}
