/*
 * Defines the release channels and the download-to-install states an application can have, plus a
 * contract for objects that carry a list of channels.
 */
namespace SyteVel.Services.Domain.Apps
{
    public enum AplicacaoChannelEnum
    {
        /// <summary>
        /// Zero is the default value of an unset field, so None marks a channel that was never
        /// chosen.
        /// </summary>
        None = 0,

        /// <summary>
        /// Canal de beta, usado quando for necessário testar uma solução pré release.
        /// </summary>
        Beta = 1,

        /// <summary>
        /// Canal de release, usado quando for necessário testar uma solução pré estable.
        /// </summary>
        Release = 2,

        /// <summary>
        /// Canal de estable, usado quando for para uma solução que esteja finalizada.
        /// </summary>
        Stable = 3
    }

    public enum AplicacaoStatusEnum
    {
        /// <summary>
        /// Values rise in the order an app moves through them: Downloading 1, Downloaded 2,
        /// Installed 3.
        /// </summary>
        None = 0,

        /// <summary>
        /// Estado de consumo do aplication runtime, usado asm que a app está em download.
        /// </summary>
        Downloading = 1,

        /// <summary>
        /// Estado de consumo do aplication runtime, usado asm que a app foi baixado com sucesso.
        /// </summary>
        Downloaded = 2,

        /// <summary>
        /// Estado de consumo do aplication runtime, usado asm que a app foi instalada com sucesso.
        /// </summary>
        Installed = 3
    }

    public interface IAppChannels
    {
        List<AplicacaoChannelEnum> Channels { get; set; }
    }
}
