-- Мови сторінок (Components.Services.Page.Langs)
INSERT INTO langs (id, lang) VALUES
(1, 'uk-UA'),
(2, 'en-US');
