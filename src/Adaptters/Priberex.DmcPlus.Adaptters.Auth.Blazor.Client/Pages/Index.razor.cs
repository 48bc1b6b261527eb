/*
 * Renders an administrator-only user management page: a searchable, paged grid of users, modal
 * forms to create and edit a user, and a confirmation dialog to delete one. BuildRenderTree lays
 * out the markup. The private handlers respond to the search box, the grid's command buttons and
 * the form submissions by calling CrudService and changing the visibility flags that the render
 * tree reads. Point-of-sale options for both forms are loaded once in OnInitializedAsync. After a
 * successful create, update or delete, the handlers reload the grid through the reference captured
 * during rendering, and Loader is shown around each of those calls and around the edit fetch.
 */
using System.Linq.Expressions;
using Priberex.DddInfrastructure.Core.Queries;
using Priberex.DmcPlus.Adapters.Auth.Blazor.Shared.Models;
using Priberex.DmcPlus.Adapters.Blazor.Components;
using Priberex.DmcPlus.Adapters.Blazor.Components.Forms;
using Priberex.DmcPlus.Adapters.Blazor.Components.Localization.Interfaces;
using Priberex.DmcPlus.Adapters.Blazor.Components.Models;
using Priberex.DmcPlus.Adapters.Blazor.Components.Services;
using Priberex.DmcPlus.Adapters.Blazor.Shared.Models;
using Priberex.DmcPlus.CentroServizi.Contracts.QueryModels;
using Priberex.DmcPlus.CentroServizi.Contracts.QueryParameters;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Telerik.Blazor;
using Telerik.Blazor.Components;
using Telerik.DataSource;

namespace Priberex.DmcPlus.Adapters.Auth.Blazor.Client.Pages;

/// <summary>
/// Only users in the AMMINISTRATORE role can reach this page, and the "/" route makes it the
/// application's landing page.
/// </summary>
[Authorize(Roles = "AMMINISTRATORE")]
[Route("/")]
public class Index : ComponentBase
{
    /// <summary>
    /// Page-wide loader shown around the edit fetch and around every create, update and delete
    /// call. The null-forgiving initializer only silences nullability warnings until injection
    /// assigns it.
    /// </summary>
    [Inject] private PageLoaderService Loader { get; set; } = null!;
    [Inject] private CrudService CrudService { get; set; }
    [Inject] private ILocalizationHelper ResHelper { get; set; }

    /// <summary>
    /// Shared between the SearchBox and the grid. The grid receives ShowLoader and HideLoader as
    /// actions, so the grid's loading drives the spinner inside the search box.
    /// </summary>
    private SearchBoxLoaderStatus searchBoxLoaderStatus = new SearchBoxLoaderStatus();

    /// <summary>
    /// Assigned by the reference capture during rendering and null until then. The handlers that
    /// call ReloadAsync on it are triggered from rendered UI, so they run after it is set.
    /// </summary>
    private Grid<ListaUtentiQueryModel, ListaUtentiQueryParameters> grid;
    /// <summary>
    /// Last text typed into the search box. LoadGridDataAsync copies it into every query it
    /// forwards, so any grid load, not only the one triggered by typing, carries the filter.
    /// </summary>
    private string searchText = string.Empty;
    /// <summary>
    /// One id shared by both Form components and both FormButtons footers. Because the forms use
    /// external buttons, each footer uses this id to reach its form.
    /// </summary>
    private Guid formId = Guid.NewGuid();

    /// <summary>
    /// Backing object for the create form. CloseCreateWindowAsync swaps in a fresh instance, so a
    /// reopened window starts empty.
    /// </summary>
    private CreaUtenteModel creaUtenteModel = new();
    /// <summary>
    /// Backing object for the edit form. ShowEditWindowAsync replaces it with the fetched copy, and
    /// it is reset to a blank instance on close.
    /// </summary>
    private ModificaUtenteModel modificaUtenteModel = new();

    /// <summary>
    /// Options for both point-of-sale multiselects. If the initial load fails it stays empty, and
    /// those pickers offer no choices.
    /// </summary>
    private List<MultiSelectModel> centriDisponibili = new();

    /// <summary>
    /// Visibility flags read by the two modal windows on each render. Handlers change them, and the
    /// component re-renders afterwards because every callback is created with this as receiver.
    /// </summary>
    private bool createUtenteWindowIsVisible;
    private bool editWindowIsVisible;

    /// <summary>
    /// Id remembered between the trash-button click and the confirmation, since the confirm
    /// dialog's callback receives no arguments.
    /// </summary>
    private Guid idUtenteDaEliminare;
    private bool eliminazioneUtenteConfirmDialogIsVisible;

    /// <summary>
    /// The sequence numbers passed to the builder are fixed per position so the renderer can diff
    /// one render against the next. When adding or moving markup, keep them unique and constant
    /// rather than computing them.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sets the browser tab title, for example "DMC+ Auth Manager - " followed by the localized
        // users.users text.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, "DMC+ Auth Manager - ");
            title.AddContent(3, ResHelper.GetString("users.users"));
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\n\n\n\n");

        // Page header holding the title, the search box and the new-user button.
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "page-header");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "container-xl");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "page-header-inner flex-wrap flex-md-nowrap");
        builder.OpenElement(11, "h2");
        builder.AddAttribute(12, "class", "page-header-title flex-grow-1 flex-md-grow-0 py-2 py-md-0 mr-3");
        builder.AddContent(13, ResHelper.GetString("users.users"));
        builder.CloseElement();
        builder.AddMarkupContent(14, "\n            ");
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "page-header-searchbar py-2 py-md-0");
        // Typing raises SearchTextChanged, which is handled by SearchTextChangedAsync: it stores
        // the text and then reloads the grid.
        builder.OpenComponent<SearchBox>(17);
        builder.AddAttribute(18, "LoaderStatus", searchBoxLoaderStatus);
        builder.AddAttribute(19, "SearchTextChanged", EventCallback.Factory.Create<string>(this, SearchTextChangedAsync));
        builder.AddAttribute(20, "Placeholder", ResHelper.GetString("users.searchusers"));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(21, "\n            ");
        builder.OpenComponent<TelerikButton>(22);
        // Only flips the flag. The create window appears on the re-render that follows the
        // callback and shows whatever creaUtenteModel currently holds.
        builder.AddAttribute(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { createUtenteWindowIsVisible = true; }));
        builder.AddAttribute(24, "Primary", true);
        builder.AddAttribute(25, "ChildContent", (RenderFragment)(button =>
        {
            button.AddMarkupContent(26, "<i class=\"far fa-plus fa-fw mr-2\"></i>");
            button.AddContent(27, ResHelper.GetString("users.newuser"));
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(28, "\n\n");

        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "container-xl container-expand mb-3");
        // Grid typed on ListaUtentiQueryModel rows and ListaUtentiQueryParameters queries.
        builder.OpenComponent<Grid<ListaUtentiQueryModel, ListaUtentiQueryParameters>>(31);
        // The grid delegates data loading to LoadGridDataAsync, which adds the current search text
        // and returns a success flag together with the page of results.
        builder.AddAttribute(32, "OnLoadData", (Func<ListaUtentiQueryParameters, Task<(bool, PagedQueryResult<ListaUtentiQueryModel>)>>)LoadGridDataAsync);
        // Initial ordering is by name, ascending. A new descriptor list is built on every render.
        builder.AddAttribute(33, "SortDescriptors", new List<SortDescriptor> { new SortDescriptor("Denominazione", ListSortDirection.Ascending) });
        builder.AddAttribute(34, "ShowLoaderAction", (Action)searchBoxLoaderStatus.ShowLoader);
        builder.AddAttribute(35, "HideLoaderAction", (Action)searchBoxLoaderStatus.HideLoader);
        builder.AddAttribute(36, "PageSize", 10);
        builder.AddAttribute(37, "Columns", (RenderFragment)(columns =>
        {
            columns.OpenComponent<GridColumn>(38);
            columns.AddAttribute(39, "Field", "Denominazione");
            columns.AddAttribute(40, "Title", ResHelper.GetString("users.name"));
            columns.CloseComponent();
            columns.AddMarkupContent(41, "\n            ");
            columns.OpenComponent<GridColumn>(42);
            columns.AddAttribute(43, "Field", "Username");
            columns.AddAttribute(44, "Title", ResHelper.GetString("users.username"));
            columns.CloseComponent();
            columns.AddMarkupContent(45, "\n            ");
            columns.OpenComponent<GridColumn>(46);
            columns.AddAttribute(47, "Field", "Profilo");
            columns.AddAttribute(48, "Title", ResHelper.GetString("users.profile"));
            columns.CloseComponent();
            columns.AddMarkupContent(49, "\n            ");
            columns.OpenComponent<GridColumn>(50);
            columns.AddAttribute(51, "Field", "Abilitato");
            columns.AddAttribute(52, "Width", "10%");
            columns.AddAttribute(53, "Title", ResHelper.GetString("users.enabled"));
            // Renders a centered check icon only when the user is enabled. Disabled users get an
            // empty centered cell.
            columns.AddAttribute(54, "Template", (RenderFragment<object>)(context => cell =>
            {
                cell.OpenElement(55, "div");
                cell.AddAttribute(56, "class", "text-center");
                if ((context as ListaUtentiQueryModel).Abilitato)
                {
                    cell.AddMarkupContent(57, "<span><i class=\"far fa-check fa-fw fa-lg\"></i></span>");
                }
                cell.CloseElement();
            }));
            columns.CloseComponent();
            columns.AddMarkupContent(58, "\n            ");
            // Each row gets an edit button and a delete button. Both handlers read the row from
            // GridCommandEventArgs.Item, so the template ignores its context argument.
            columns.OpenComponent<GridCommandColumn>(59);
            columns.AddAttribute(60, "ChildContent", (RenderFragment<object>)(context => commands =>
            {
                commands.OpenComponent<GridCommandButton>(61);
                commands.AddAttribute(62, "OnClick", EventCallback.Factory.Create<GridCommandEventArgs>(this, OnEditHandler));
                commands.AddAttribute(63, "IconClass", "far fa-edit fa-fw fa-lg mr-xl-1");
                commands.CloseComponent();
                commands.AddMarkupContent(64, "\n                ");
                commands.OpenComponent<GridCommandButton>(65);
                commands.AddAttribute(66, "OnClick", EventCallback.Factory.Create<GridCommandEventArgs>(this, OnDeleteHandler));
                commands.AddAttribute(67, "IconClass", "far fa-trash fa-fw fa-lg");
                commands.CloseComponent();
            }));
            columns.CloseComponent();
        }));
        // Captures the grid instance so the search, create, update and delete paths can ask it to
        // reload.
        builder.AddComponentReferenceCapture(68, component => grid = (Grid<ListaUtentiQueryModel, ListaUtentiQueryParameters>)component);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(69, "\n\n");

        // Create window, shown by createUtenteWindowIsVisible. Closing it through the close button
        // or cancel discards the input without reloading the grid.
        builder.OpenComponent<ModalWindow>(70);
        builder.AddAttribute(71, "Visible", createUtenteWindowIsVisible);
        builder.AddAttribute(72, "OnClose", EventCallback.Factory.Create(this, () => CloseCreateWindowAsync(false)));
        builder.AddAttribute(73, "Size", ModalSize.Large);
        builder.AddAttribute(74, "WindowTitle", (RenderFragment)(title =>
        {
            title.AddContent(75, ResHelper.GetString("users.newuser"));
        }));
        builder.AddAttribute(76, "WindowContent", (RenderFragment)(content =>
        {
            content.OpenComponent<Form<CreaUtenteModel>>(77);
            content.AddAttribute(78, "Id", formId);
            content.AddAttribute(79, "UseExternalButtons", true);
            content.AddAttribute(80, "Item", creaUtenteModel);
            content.AddAttribute(81, "OnSave", EventCallback.Factory.Create<CreaUtenteModel>(this, CreaUtenteAsync));
            // Set only on the create form; the edit form leaves this option at its default.
            content.AddAttribute(82, "SubmitOnlyIfModified", true);
            // The Fields template receives the form's item as utente. Each ValueChanged lambda
            // writes back into that instance, and each ValueExpression names the same property, so
            // value, change and field identity all point at one member.
            content.AddAttribute(83, "Fields", (RenderFragment<CreaUtenteModel>)(utente => fields =>
            {
                fields.OpenComponent<TextBox>(84);
                fields.AddAttribute(85, "Label", ResHelper.GetString("users.name") + " *");
                fields.AddAttribute(86, "Placeholder", ResHelper.GetString("users.name"));
                fields.AddAttribute(87, "Value", utente.Denominazione);
                fields.AddAttribute(88, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { utente.Denominazione = value; }));
                fields.AddAttribute(89, "ValueExpression", (Expression<Func<string>>)(() => utente.Denominazione));
                fields.CloseComponent();
                fields.AddMarkupContent(90, "\n                ");
                fields.OpenComponent<TextBox>(91);
                fields.AddAttribute(92, "Label", ResHelper.GetString("users.email") + " *");
                fields.AddAttribute(93, "Placeholder", ResHelper.GetString("users.email"));
                fields.AddAttribute(94, "Value", utente.Email);
                fields.AddAttribute(95, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { utente.Email = value; }));
                fields.AddAttribute(96, "ValueExpression", (Expression<Func<string>>)(() => utente.Email));
                fields.CloseComponent();
                fields.AddMarkupContent(97, "\n                ");
                fields.OpenComponent<TextBox>(98);
                fields.AddAttribute(99, "Label", ResHelper.GetString("users.username") + " *");
                fields.AddAttribute(100, "Placeholder", ResHelper.GetString("users.username"));
                fields.AddAttribute(101, "Value", utente.Username);
                fields.AddAttribute(102, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { utente.Username = value; }));
                fields.AddAttribute(103, "ValueExpression", (Expression<Func<string>>)(() => utente.Username));
                fields.CloseComponent();
                fields.AddMarkupContent(104, "\n                ");
                fields.OpenComponent<TextBox>(105);
                fields.AddAttribute(106, "Label", ResHelper.GetString("users.password") + " *");
                fields.AddAttribute(107, "Placeholder", ResHelper.GetString("users.password"));
                fields.AddAttribute(108, "Value", utente.Password);
                fields.AddAttribute(109, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { utente.Password = value; }));
                fields.AddAttribute(110, "ValueExpression", (Expression<Func<string>>)(() => utente.Password));
                fields.CloseComponent();
                fields.AddMarkupContent(111, "\n                ");
                fields.OpenComponent<TextBox>(112);
                fields.AddAttribute(113, "Label", ResHelper.GetString("users.confirmpassword") + " *");
                fields.AddAttribute(114, "Placeholder", ResHelper.GetString("users.confirmpassword"));
                fields.AddAttribute(115, "Value", utente.ConfermaPassword);
                fields.AddAttribute(116, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { utente.ConfermaPassword = value; }));
                fields.AddAttribute(117, "ValueExpression", (Expression<Func<string>>)(() => utente.ConfermaPassword));
                fields.CloseComponent();
                fields.AddMarkupContent(118, "\n                ");
                fields.OpenComponent<ButtonsList>(119);
                fields.AddAttribute(120, "Label", ResHelper.GetString("users.profile") + " *");
                // Profile choices come from a static list on the model type, not from a server
                // call.
                fields.AddAttribute(121, "Items", CreaUtenteModel.ProfiliDisponibili);
                fields.AddAttribute(122, "Value", utente.Profilo);
                fields.AddAttribute(123, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { utente.Profilo = value; }));
                fields.AddAttribute(124, "ValueExpression", (Expression<Func<string>>)(() => utente.Profilo));
                fields.CloseComponent();
                fields.AddMarkupContent(125, "\n                ");
                fields.OpenElement(126, "div");
                fields.AddAttribute(127, "class", "form-group row");
                fields.OpenElement(128, "label");
                fields.AddAttribute(129, "class", "col-sm-3 col-form-label");
                fields.AddContent(130, ResHelper.GetString("users.pointofsales") + " *");
                fields.CloseElement();
                fields.AddMarkupContent(131, "\n                    ");
                fields.OpenElement(132, "div");
                fields.AddAttribute(133, "class", "col-sm");
                // Selected point-of-sale ids are stored on the model as a List of Guid. Options
                // come from centriDisponibili, matched through the Value and Text property names
                // that LoadCentriDisponibili fills on each MultiSelectModel.
                fields.OpenComponent<TelerikMultiSelect<MultiSelectModel, Guid>>(134);
                fields.AddAttribute(135, "Data", centriDisponibili);
                fields.AddAttribute(136, "ValueField", "Value");
                fields.AddAttribute(137, "TextField", "Text");
                fields.AddAttribute(138, "Placeholder", ResHelper.GetString("users.pointofsales"));
                fields.AddAttribute(139, "ClearButton", true);
                fields.AddAttribute(140, "Filterable", true);
                fields.AddAttribute(141, "FilterOperator", StringFilterOperator.Contains);
                // Keeps the dropdown open after each pick, so several centres can be chosen in one
                // go.
                fields.AddAttribute(142, "AutoClose", false);
                fields.AddAttribute(143, "Width", "100%");
                fields.AddAttribute(144, "Value", utente.IdsCentriSelezionati);
                fields.AddAttribute(145, "ValueChanged", EventCallback.Factory.Create<List<Guid>>(this, value => { utente.IdsCentriSelezionati = value; }));
                fields.AddAttribute(146, "ValueExpression", (Expression<Func<List<Guid>>>)(() => utente.IdsCentriSelezionati));
                fields.CloseComponent();
                fields.CloseElement();
                fields.CloseElement();
            }));
            content.CloseComponent();
        }));
        builder.AddAttribute(147, "WindowFooter", (RenderFragment)(footer =>
        {
            // Footer buttons sit outside the form and reach it through formId. Cancel follows the
            // same no-reload close path as the window's own close button.
            footer.OpenComponent<FormButtons>(148);
            footer.AddAttribute(149, "FormId", formId);
            footer.AddAttribute(150, "SubmitButtonText", ResHelper.GetString("general.create"));
            footer.AddAttribute(151, "OnCancel", EventCallback.Factory.Create(this, () => CloseCreateWindowAsync(false)));
            footer.AddAttribute(152, "AlignRight", false);
            footer.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(153, "\n\n");

        // Edit window, mirroring the create one. It binds modificaUtenteModel and adds a checkbox
        // for the enabled state.
        builder.OpenComponent<ModalWindow>(154);
        builder.AddAttribute(155, "Visible", editWindowIsVisible);
        builder.AddAttribute(156, "OnClose", EventCallback.Factory.Create(this, () => CloseEditWindowAsync(false)));
        builder.AddAttribute(157, "Size", ModalSize.Large);
        builder.AddAttribute(158, "WindowTitle", (RenderFragment)(title =>
        {
            title.AddContent(159, ResHelper.GetString("users.edituser"));
        }));
        builder.AddAttribute(160, "WindowContent", (RenderFragment)(content =>
        {
            content.OpenElement(161, "div");
            content.AddAttribute(162, "class", "ui-form-horizontal py-2");
            content.OpenComponent<Form<ModificaUtenteModel>>(163);
            content.AddAttribute(164, "Id", formId);
            content.AddAttribute(165, "UseExternalButtons", true);
            content.AddAttribute(166, "Item", modificaUtenteModel);
            content.AddAttribute(167, "OnSave", EventCallback.Factory.Create<ModificaUtenteModel>(this, ModificaUtenteAsync));
            content.AddAttribute(168, "Fields", (RenderFragment<ModificaUtenteModel>)(utente => fields =>
            {
                fields.OpenComponent<TextBox>(169);
                fields.AddAttribute(170, "Label", ResHelper.GetString("users.name") + " *");
                fields.AddAttribute(171, "Placeholder", ResHelper.GetString("users.name"));
                fields.AddAttribute(172, "Value", utente.Denominazione);
                fields.AddAttribute(173, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { utente.Denominazione = value; }));
                fields.AddAttribute(174, "ValueExpression", (Expression<Func<string>>)(() => utente.Denominazione));
                fields.CloseComponent();
                fields.AddMarkupContent(175, "\n                    ");
                fields.OpenComponent<TextBox>(176);
                fields.AddAttribute(177, "Label", ResHelper.GetString("users.email") + " *");
                fields.AddAttribute(178, "Placeholder", ResHelper.GetString("users.email"));
                fields.AddAttribute(179, "Value", utente.Email);
                fields.AddAttribute(180, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { utente.Email = value; }));
                fields.AddAttribute(181, "ValueExpression", (Expression<Func<string>>)(() => utente.Email));
                fields.CloseComponent();
                fields.AddMarkupContent(182, "\n                    ");
                fields.OpenComponent<TextBox>(183);
                fields.AddAttribute(184, "Label", ResHelper.GetString("users.username") + " *");
                fields.AddAttribute(185, "Placeholder", ResHelper.GetString("users.username"));
                fields.AddAttribute(186, "Value", utente.Username);
                fields.AddAttribute(187, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { utente.Username = value; }));
                fields.AddAttribute(188, "ValueExpression", (Expression<Func<string>>)(() => utente.Username));
                fields.CloseComponent();
                fields.AddMarkupContent(189, "\n                    ");
                fields.OpenComponent<TextBox>(190);
                // The password and confirm-password labels here carry no asterisk, unlike those on
                // the create form.
                fields.AddAttribute(191, "Label", ResHelper.GetString("users.password"));
                fields.AddAttribute(192, "Placeholder", ResHelper.GetString("users.password"));
                fields.AddAttribute(193, "Value", utente.Password);
                fields.AddAttribute(194, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { utente.Password = value; }));
                fields.AddAttribute(195, "ValueExpression", (Expression<Func<string>>)(() => utente.Password));
                fields.CloseComponent();
                fields.AddMarkupContent(196, "\n                    ");
                fields.OpenComponent<TextBox>(197);
                fields.AddAttribute(198, "Label", ResHelper.GetString("users.confirmpassword"));
                fields.AddAttribute(199, "Placeholder", ResHelper.GetString("users.confirmpassword"));
                fields.AddAttribute(200, "Value", utente.ConfermaPassword);
                fields.AddAttribute(201, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { utente.ConfermaPassword = value; }));
                fields.AddAttribute(202, "ValueExpression", (Expression<Func<string>>)(() => utente.ConfermaPassword));
                fields.CloseComponent();
                fields.AddMarkupContent(203, "\n                    ");
                fields.OpenComponent<ButtonsList>(204);
                fields.AddAttribute(205, "Label", ResHelper.GetString("users.profile") + " *");
                fields.AddAttribute(206, "Items", ModificaUtenteModel.ProfiliDisponibili);
                fields.AddAttribute(207, "Value", utente.Profilo);
                fields.AddAttribute(208, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { utente.Profilo = value; }));
                fields.AddAttribute(209, "ValueExpression", (Expression<Func<string>>)(() => utente.Profilo));
                fields.CloseComponent();
                fields.AddMarkupContent(210, "\n                    ");
                fields.OpenElement(211, "div");
                fields.AddAttribute(212, "class", "form-group row");
                fields.OpenElement(213, "label");
                fields.AddAttribute(214, "class", "col-sm-3 col-form-label");
                fields.AddContent(215, ResHelper.GetString("users.pointofsales") + " *");
                fields.CloseElement();
                fields.AddMarkupContent(216, "\n                        ");
                fields.OpenElement(217, "div");
                fields.AddAttribute(218, "class", "col-sm");
                fields.OpenComponent<TelerikMultiSelect<MultiSelectModel, Guid>>(219);
                fields.AddAttribute(220, "Data", centriDisponibili);
                fields.AddAttribute(221, "ValueField", "Value");
                fields.AddAttribute(222, "TextField", "Text");
                fields.AddAttribute(223, "Placeholder", ResHelper.GetString("users.pointofsales"));
                fields.AddAttribute(224, "ClearButton", true);
                fields.AddAttribute(225, "Filterable", true);
                fields.AddAttribute(226, "FilterOperator", StringFilterOperator.Contains);
                fields.AddAttribute(227, "AutoClose", false);
                fields.AddAttribute(228, "Width", "100%");
                fields.AddAttribute(229, "Value", utente.IdsCentriSelezionati);
                fields.AddAttribute(230, "ValueChanged", EventCallback.Factory.Create<List<Guid>>(this, value => { utente.IdsCentriSelezionati = value; }));
                fields.AddAttribute(231, "ValueExpression", (Expression<Func<List<Guid>>>)(() => utente.IdsCentriSelezionati));
                fields.CloseComponent();
                fields.CloseElement();
                fields.CloseElement();
                fields.AddMarkupContent(232, "\n                    ");
                // Only the edit form exposes Abilitato, so a new user gets whatever value
                // CreaUtenteModel carries by default.
                fields.OpenComponent<CheckBox>(233);
                fields.AddAttribute(234, "Label", ResHelper.GetString("users.enabled"));
                fields.AddAttribute(235, "LabelClass", "col-sm-3");
                fields.AddAttribute(236, "Value", utente.Abilitato);
                fields.AddAttribute(237, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => { utente.Abilitato = value; }));
                fields.AddAttribute(238, "ValueExpression", (Expression<Func<bool>>)(() => utente.Abilitato));
                fields.CloseComponent();
            }));
            content.CloseComponent();
            content.CloseElement();
        }));
        builder.AddAttribute(239, "WindowFooter", (RenderFragment)(footer =>
        {
            // No SubmitButtonText is passed here, so the submit button shows the default text of
            // FormButtons.
            footer.OpenComponent<FormButtons>(240);
            footer.AddAttribute(241, "FormId", formId);
            footer.AddAttribute(242, "OnCancel", EventCallback.Factory.Create(this, () => CloseEditWindowAsync(false)));
            footer.AddAttribute(243, "AlignRight", false);
            footer.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(244, "\n\n");

        // Delete confirmation. Its visibility is two-way bound through VisibleChanged, so the
        // dialog can hide itself. OnConfirmed runs EliminaUtenteAsync with the id stored by
        // OnDeleteHandler.
        builder.OpenComponent<ConfirmDialog>(245);
        builder.AddAttribute(246, "Title", ResHelper.GetString("users.deleteuser"));
        builder.AddAttribute(247, "Content", ResHelper.GetString("users.deleteuserconfirmation"));
        builder.AddAttribute(248, "OnConfirmed", EventCallback.Factory.Create(this, EliminaUtenteAsync));
        builder.AddAttribute(249, "Visible", eliminazioneUtenteConfirmDialogIsVisible);
        builder.AddAttribute(250, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => { eliminazioneUtenteConfirmDialogIsVisible = value; }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Loads the point-of-sale options once per component instance, after base initialization.
    /// Blazor can render once while this await is pending, so the first render may show the pickers
    /// with an empty list.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        await LoadCentriDisponibili();
    }

    /// <summary>
    /// Fetches key/value pairs from the ListaCentri dropdown source and maps each key to Value and
    /// each text to Text. On failure the existing list is left untouched.
    /// </summary>
    private async Task LoadCentriDisponibili()
    {
        (bool success, var centri) = await CrudService.TryLoadDropDownData("ListaCentri");

        if (success)
        {
            // Assigning a new list, rather than appending, means a repeated call never duplicates
            // entries.
            centriDisponibili = centri.Select(x => new MultiSelectModel()
            {
                Value = x.Key,
                Text = x.Value
            }).ToList();
        }
    }

    /// <summary>
    /// Stores the new text before reloading, because LoadGridDataAsync reads the field. For
    /// example, typing "ros" sets searchText to "ros", and the next load sends SearchText "ros".
    /// </summary>
    private async Task SearchTextChangedAsync(string searchText)
    {
        this.searchText = searchText;
        await grid.ReloadAsync(false);
    }

    /// <summary>
    /// Overwrites any search text the grid put in the parameters with the page's own field. It then
    /// forwards the query to CrudService and returns the success flag and paged result unchanged.
    /// </summary>
    private async Task<(bool, PagedQueryResult<ListaUtentiQueryModel>)> LoadGridDataAsync(ListaUtentiQueryParameters parameters)
    {
        parameters.SearchText = searchText;
        return await CrudService.TryLoadGridDataAsync<ListaUtentiQueryParameters, ListaUtentiQueryModel>(parameters, "");
    }

    private async Task OnEditHandler(GridCommandEventArgs args)
    {
        // The row is cast with as. The grid is typed on ListaUtentiQueryModel, so its items are of
        // that type, and only the Id is needed to fetch the editable copy.
        var utente = args.Item as ListaUtentiQueryModel;
        await ShowEditWindowAsync(utente.Id);
    }

    /// <summary>
    /// Fetches the full editable user by id. The window opens only if the fetch succeeds; otherwise
    /// it stays closed and the previous model stays in place. The loader is hidden in both cases.
    /// </summary>
    private async Task ShowEditWindowAsync(Guid itemId)
    {
        Loader.Show();
        (bool success, ModificaUtenteModel result) = await CrudService.TryGetAsync<ModificaUtenteModel>(itemId);
        if (success)
        {
            // The model is replaced before the window becomes visible, so the form's first render
            // already shows the fetched values.
            modificaUtenteModel = result;
            editWindowIsVisible = true;
        }
        Loader.Hide();
    }

    /// <summary>
    /// Shared close path for the create window. It hides the window and replaces the model so
    /// earlier input, passwords included, does not reappear. It reloads the grid only when called
    /// after a successful save.
    /// </summary>
    private async Task CloseCreateWindowAsync(bool reloadGrid)
    {
        createUtenteWindowIsVisible = false;
        creaUtenteModel = new();

        if (reloadGrid)
        {
            await grid.ReloadAsync(false);
        }
    }

    /// <summary>
    /// On success, closes the window and reloads the grid before hiding the loader. On failure, the
    /// window stays open with the entered data so the user can correct it.
    /// </summary>
    private async Task CreaUtenteAsync(CreaUtenteModel model)
    {
        Loader.Show();
        var success = await CrudService.CreateAsync(model);
        if (success)
        {
            await CloseCreateWindowAsync(true);
        }
        Loader.Hide();
    }


    /// <summary>
    /// Same close path as for the create window, applied to the edit window and its model.
    /// </summary>
    private async Task CloseEditWindowAsync(bool reloadGrid)
    {
        editWindowIsVisible = false;
        modificaUtenteModel = new();

        if (reloadGrid)
        {
            await grid.ReloadAsync(false);
        }
    }

    /// <summary>
    /// Sends the edited model. Success closes the window and reloads the grid; failure keeps the
    /// window open with its data.
    /// </summary>
    private async Task ModificaUtenteAsync(ModificaUtenteModel model)
    {
        Loader.Show();
        var success = await CrudService.UpdateAsync(model);
        if (success)
        {
            await CloseEditWindowAsync(true);
        }
        Loader.Hide();
    }

    /// <summary>
    /// Only records the id and shows the dialog; nothing is deleted until the user confirms.
    /// </summary>
    private void OnDeleteHandler(GridCommandEventArgs args)
    {
        var item = args.Item as ListaUtentiQueryModel;
        idUtenteDaEliminare = item.Id;

        eliminazioneUtenteConfirmDialogIsVisible = true;
    }

    /// <summary>
    /// Deletes the recorded user and reloads the grid only on success. The dialog's own visibility
    /// is handled by its VisibleChanged binding, not here.
    /// </summary>
    private async Task EliminaUtenteAsync()
    {
        Loader.Show();
        var success = await CrudService.DeleteAsync<ModificaUtenteModel>(idUtenteDaEliminare);

        if (success)
        {
            await grid.ReloadAsync(false);
        }

        Loader.Hide();
    }
}
