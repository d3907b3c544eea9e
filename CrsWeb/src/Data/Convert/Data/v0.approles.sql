-- Ролі користувачів (Models/UserRole.cs)
INSERT INTO approles (name, normalizedname) VALUES
('Developer', 'DEVELOPER'),
('Admin', 'ADMIN'),
('DealersAdmin', 'DEALERSADMIN'),
('Dealer', 'DEALER'),
('HistoryUser', 'HISTORYUSER'),
('ContentUser', 'CONTENTUSER'),
('Api', 'API'),
('TaxUser', 'TAXUSER'),
('LicenseReviewer', 'LICENSEREVIEWER');
