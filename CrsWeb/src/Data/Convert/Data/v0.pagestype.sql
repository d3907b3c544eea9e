-- Типи сторінок (Components.Services.Page.PageTypes)
INSERT INTO pagestype (id, name) VALUES
(0, 'Unknown'),
(1, 'Page'),
(2, 'Content'),
(3, 'Hint'),
(4, 'Tax');
